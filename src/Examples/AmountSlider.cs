using UnityEngine;
using UnityEngine.UI;

namespace Examples
{
	public class AmountSlider : MonoBehaviour 
	{
		
		public Text AmountLabel;
		public Scrollbar AmountScrollBar;
		// Use this for initialization
		void Start () 
		{
		
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}
		
		public void OnScrollValueChanged(float value)
		{
			// Reads the scrollbar rather than the argument; 0..1 maps to 0..10, truncated, e.g.
			// 0.57 gives 5.
			var amount = (int)(AmountScrollBar.value * 10.0f);
			
			AmountLabel.text =  amount.ToString();
		}
	}
}
