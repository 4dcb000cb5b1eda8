using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class test : MonoBehaviour
{
    public Text text;

    private WebSocket ws;
    private bool received = false;
    private string buffer;
    private readonly object bufferLock = new object();

    private void Start()
    {
        ws = new WebSocket("wss://localhost:1234/1.0.0");
        // websocket-sharp raises OnMessage off the main thread, so the handler only adds the
        // text to the buffer and sets a flag for Update to apply.
        ws.OnMessage += (sender, e) =>
        {
            lock (bufferLock)
            {
                buffer += e.Data;
                received = true;
            }
        };
        ws.Connect();
    }

    private void Update()
    {
        if(received)
        {
            lock (bufferLock)
            {
                text.text += buffer;
                buffer = null;
                received = false;
            }
        }
    }

    public void OnClick()
    {
        var msg = "{\"id\":\"echo\",\"arg\":\"lalala\"}\r\n";
        ws.Send(msg);
        text.text += msg;
    }
}
