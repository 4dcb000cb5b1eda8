/*
 * Shows the user's server transactions a page at a time, using a connection manager's static
 * events. Awake shows the balance and asks for the first page; if the link is down, it connects
 * first and requests the page when the next reply arrives. Each request attaches its handlers
 * before sending, and its response coroutine detaches them. The handlers only enqueue coroutines
 * on a queue that Update checks every frame. Scrolling past the top reloads the scene, and
 * scrolling past the bottom requests the next page until an empty page comes back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SimpleJSON;
using Heyzap;

public class transactionsScene : MonoBehaviour
{
	ModalPanel modalPanel;
	LoadingPanel loadingPanel;
	ScrollList transScrollList;
	MainMenuFields mainMenuFields;

	public int limit;
	int skip;
	public Transform menuPanel;

	private bool loadingTransactions = false;
	private RectTransform scrollViewTransform;
	private RectTransform pageUpPanel;
	private bool emptyTransactions = false;

	void Start ()
	{
		scrollViewTransform = GameObject.Find("Content").GetComponent<RectTransform>();
		pageUpPanel = GameObject.Find("PageUpPanel").GetComponent<RectTransform>();
	}

	void Awake() 
	{
		modalPanel = ModalPanel.Instance();
		loadingPanel = LoadingPanel.Instance();

		HZBannerAd.Hide();

		if ( (VeldetoManager.netStatus == "green") || (VeldetoManager.netStatus == "orange") )
		{
			// The balance string is divided by 1000 and shown with three decimals, so "12345"
			// becomes "12.345 TAP".
			GameObject.Find("CurrentBalanceText").GetComponent<Text>().text = (decimal.Parse(VeldetoManager.balance)/1000).ToString("N3") + " TAP";
		}

		getTapsTransactions(skip, limit);
	}

	public void getTapsTransactions(int _skip, int _limit)
	{
		// Register to Open
		if (!VeldetoManager.isAlive)
		{
			loadingPanel.SetActive(true);
			// No page is asked for again while the link comes back.
			loadingTransactions = true;
			
			// The first reply after connecting goes to onGetTapsTransactions, which then sends the
			// page request.
			VeldetoManager.OnError += new VeldetoManager.OnErrorEvent(onError);
			VeldetoManager.OnReceive += new VeldetoManager.OnReceiveEvent(onGetTapsTransactions);
			
			VeldetoManager.connect();
		}
		else
		{
			transScrollList = gameObject.GetComponent<ScrollList>();
			
			// This uses the skip and limit fields, not the parameters; the shown callers pass
			// those same fields.
			getTransactions(skip, limit);
		}
	}

	public void onGetTapsTransactions(string data) 
	{
		DoOnMainThread.ExecuteOnMainThread.Enqueue(()=>{
			StartCoroutine(onGetTapsTransactionsManageResponse(data));
		});
	}
	
	IEnumerator onGetTapsTransactionsManageResponse(string data)
	{
		//  Disable Error and gettransactions Events to avoid call them on other scenes
		VeldetoManager.OnError  -= new VeldetoManager.OnErrorEvent(onError);
		// A new delegate for the same method on this instance matches the one added earlier, so
		// this line detaches it. If it stayed attached, every later reply would request a page
		// again.
		VeldetoManager.OnReceive -= new VeldetoManager.OnReceiveEvent(onGetTapsTransactions);
		
		loadingPanel.SetActive(false);
		
		transScrollList = gameObject.GetComponent<ScrollList>();
		loadingTransactions = false;
		getTransactions(skip, limit);
		yield return null;
	}

	public void getTransactions(int _skip, int _limit)
	{
		if (!emptyTransactions)
		{
			loadingPanel.SetActive(true);

			loadingTransactions = true;

			JSONClass js = new JSONClass();
			js["id"] = "transactions";
			js["username"] = VeldetoManager.username;
			js["session_id"] = VeldetoManager.sessionId;
			js["seq"].AsInt = VeldetoManager.seq;
			js["skip"].AsInt = _skip;
			js["limit"].AsInt = _limit;
			
			Debug.Log("Input: " + js.ToString());
			
			// These are attached before sending so that the reply reaches onGetTransactions.
			VeldetoManager.OnError += new VeldetoManager.OnErrorEvent(onError);
			VeldetoManager.OnReceive += new VeldetoManager.OnReceiveEvent(onGetTransactions);
			
			VeldetoManager.send(js.ToString());
		}
	}

	public void onGetTransactions(string data) 
	{
		DoOnMainThread.ExecuteOnMainThread.Enqueue(()=>{
			StartCoroutine(getTransactionsManageResponse(data));
		});
	}
	
	IEnumerator getTransactionsManageResponse(string data)
	{
		//  Disable Error and gettransactions Events to avoid call them on other scenes
		VeldetoManager.OnError  -= new VeldetoManager.OnErrorEvent(onError);
		VeldetoManager.OnReceive -= new VeldetoManager.OnReceiveEvent(onGetTransactions);
		
		loadingPanel.SetActive(false);
		
		JSONNode jsResponse = JSON.Parse(data);
		
		string id = jsResponse["id"];
		
		if (id.Equals("ok"))
		{
			Debug.Log("OK: " + jsResponse.ToString());

			// An empty txs array sets emptyTransactions, after which getTransactions sends
			// nothing, so further scrolling stops asking for pages.
			if (jsResponse["txs"].AsArray.Count == 0)
			{
				emptyTransactions = true;
			}

			transScrollList.PopulateList(jsResponse);
		}
		else 
		{
			Debug.Log("KO: " + jsResponse.ToString());

			string msgTitle = "Unable to Get Tap Server Transactions";
			string msgMessage = jsResponse["error"];
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		}

		// This is cleared only after the response is handled, so scroll events that arrive in
		// between are ignored.
		loadingTransactions = false;

		yield return null;
	}

	public void onError(string data)
	{
		DoOnMainThread.ExecuteOnMainThread.Enqueue(()=>{
			StartCoroutine(onErrorManageResponse(data));
		});
	}
	
	IEnumerator onErrorManageResponse (string data)
	{
		loadingPanel.SetActive(false);
		
		VeldetoManager.OnError  -= new VeldetoManager.OnErrorEvent(onError);
		// Both receive handlers are detached because the error can follow either a connect or a
		// page request.
		VeldetoManager.OnReceive -= new VeldetoManager.OnReceiveEvent(onGetTapsTransactions);
		VeldetoManager.OnReceive -= new VeldetoManager.OnReceiveEvent(onGetTransactions);
		
		string msgTitle = "VeldeTo Session Lost";
		string msgMessage = data;
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		yield return null;
	}

	public void Update()
	{
		DoOnMainThread.checkQueue();
	}

	void onErrorFunction()
	{
		Application.LoadLevel("Main");
	}

	public void onMenuClick()
	{
		menuPanel.GetComponent<MainMenuFields>().menuClick();
	}

	public void onScrollRectChange(Vector2 position)
	{
		if (loadingTransactions)
		{
			return;
		}

		// Pulling the content down by at least the page-up panel's height reloads the scene; with
		// a panel 100 high, a y of -100 reloads.
		if (scrollViewTransform.localPosition.y <= -pageUpPanel.sizeDelta.y)
		{
			Application.LoadLevel("Transactions");
		}

		if (scrollViewTransform.sizeDelta.y > 0)
		{
			// With content 800 high and a panel 100 high, a y of 900 or more advances skip by
			// limit (0 to 20 when limit is 20) and asks for that page.
			if (scrollViewTransform.localPosition.y >= scrollViewTransform.sizeDelta.y+(pageUpPanel.sizeDelta.y))
			{
				skip += limit;

				getTapsTransactions(skip, limit);
			}
		}
	}
}
