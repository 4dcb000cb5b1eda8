/*
 * Drives the home screen, where taps on the main panel fill a block progress bar and a full bar
 * leads through an optional dialog and an ad to a "mine" request to the server. Replies arrive
 * through VeldetoManager's OnReceive and OnError events. Each handler only queues a coroutine, and
 * Update drains that queue, so all UI changes run on the main thread. Every request subscribes its
 * own reply handler, which unsubscribes itself when the reply arrives. The isMining and isNetUp
 * flags decide whether taps count, from the tap that fills the bar until the mine reply is
 * processed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;

public class homeScene : MonoBehaviour {
	private RectTransform panelRect;
	private Image netStatusImage;
	private Text netStatusIconText;
	private Text netStatusMessageText;
	private Camera cam;

	private Text levelPercentage;
	private Text levelProgress;
	private Text blockPercentage;
	private Text blockProgress;
	private Text levelText;
	private Text blockText;
	private Text difficultyText;
	private Text rewardText;
	private Text balanceText;
	private Text netStatusText;
	private Text nodesText;
	private Text usernameText;
	private Text tapsPerSecondText;
	/// <summary>
	/// Scrollbar sizes serve as fill fractions from 0 to 1, for the block here and for the level in
	/// levelBar.
	/// </summary>
	private Scrollbar progressBar;
	private Scrollbar levelBar;
	/// <summary>
	/// Holds a Time.timeSinceLevelLoad stamp for each touch that began, pruned to roughly the last
	/// second so its count is the tap rate.
	/// </summary>
	private List<float> taps = new List<float>();

	public Transform menuPanel;

	private ModalPanel modalPanel;
	private LoadingPanel loadingPanel;

	private Resolution gameResolution;
	private ScreenOrientation gameScreenOrientation;
	/// <summary>
	/// Set only from the netStatus of a successful reply, so taps are ignored until one arrives.
	/// </summary>
	private bool isNetUp = false;
	/// <summary>
	/// While true, taps are ignored. It is set by the tap that fills the bar and cleared by the
	/// mine reply, an ad failure or incomplete view, the incentivized ad's hide, or a "No" in the
	/// dialog.
	/// </summary>
	private bool isMining = false;
	private Animator animator;

	private bool showBanner = false;

	/// <summary>
	/// Below this block number the player is asked before each ad and shown the earned reward. From
	/// this block on, the ad starts at once and the bottom banner appears.
	/// </summary>
	private int blockHideHelpMessages = 10;

	// Use this for initialization
	void Start () {
		panelRect = GameObject.Find("MainPanel").GetComponent<RectTransform>();
		netStatusImage = GameObject.Find("NetStatusPanel").GetComponent<Image>();
		// A TextUnicode component is stored in a Text field, so it must derive from Text. It shows
		// the status glyph.
		netStatusIconText = GameObject.Find("NetStatusIconText").GetComponent<TextUnicode>();
		netStatusMessageText = GameObject.Find("NetStatusMessageText").GetComponent<Text>();
		// Used only as the camera for the panel hit test in Update; world positions use
		// Camera.main.
		cam = GameObject.Find("MainPanel").GetComponent<Camera>();
		balanceText = GameObject.Find ("BalanceText").GetComponent<Text>();
		blockPercentage = GameObject.Find ("BlockPercentage").GetComponent<Text>();
		levelPercentage = GameObject.Find ("LevelPercentage").GetComponent<Text>();
		levelText = GameObject.Find ("LevelValueText").GetComponent<Text>();
		blockText = GameObject.Find ("BlockValueText").GetComponent<Text>();
		difficultyText = GameObject.Find ("DifficultyValueText").GetComponent<Text>();
		rewardText = GameObject.Find ("RewardValueText").GetComponent<Text>();
		progressBar = GameObject.Find ("MiningBar").GetComponent<Scrollbar>();
		blockProgress = GameObject.Find ("BlockProgress").GetComponent<Text>();
		levelBar = GameObject.Find ("LevelBar").GetComponent<Scrollbar>();
		levelProgress = GameObject.Find ("LevelProgress").GetComponent<Text>();
		nodesText  = GameObject.Find ("NodesValueText").GetComponent<Text>();
		netStatusText = GameObject.Find ("NetStatusValueText").GetComponent<Text>();
		usernameText = GameObject.Find ("UsernameText").GetComponent<Text>();
		tapsPerSecondText = GameObject.Find ("TapsSecValueText").GetComponent<Text>();
		animator = GameObject.Find ("MainPanel").GetComponent<Animator>();
		// The listeners are registered before the first fetch, so fetch results such as
		// "fetch_failed" reach them.
		initAdvert();
		fetchAdvert();
	}

	public void initAdvert(){
		// For the interstitial, closing the ad ("hide") is what requests the reward; no completion
		// result is checked.
		Heyzap.HZInterstitialAd.AdDisplayListener interstitialListener = delegate(string adState, string adTag) {
			if( adState.Equals("show") ) {
				Debug.Log( "Ad. Show" );
				Debug.Log( Application.levelCount.ToString() );
			}

			if( adState.Equals("hide") ) {
				Debug.Log( "Ad. hide" );
				Debug.Log( Application.levelCount.ToString() );
				// isMining stays true here and is cleared only when the mine response arrives.
				getTapsReward();
			}

			if( adState.Equals("click") ) {
				Debug.Log( "Ad. click" );
			}

			if( adState.Equals("available") ) {
				Debug.Log( "Ad. available" );
			}

			// Clearing isMining lets taps resume. The bar was already reset to zero when the block
			// filled, so the player starts the block again.
			if( adState.Equals("fetch_failed") || adState.Equals("failed") ) {
				Debug.Log( "Ad. failed" );
				modalPanel.ModalNativeBoxMessage("Unable to Mine the Block",
				                                 "There is no Ad available. Please, try again in a couple of minutes.");
				isMining = false;
			}
		};
		Heyzap.HZInterstitialAd.SetDisplayListener(interstitialListener);

		// For the incentivized ad, the reward request follows only "incentivized_result_complete",
		// while "hide" just re-enables taps.
		Heyzap.HZIncentivizedAd.AdDisplayListener incentivizedListener = delegate(string adState, string adTag) {
			if( adState.Equals("show") ) {
				Debug.Log( "Ad. Show" );
				Debug.Log( Application.levelCount.ToString() );
			}
			
			if( adState.Equals("hide") ) {
				Debug.Log( "Ad. hide" );
				Debug.Log( Application.levelCount.ToString() );
				isMining = false;
			}
			
			if( adState.Equals("click") ) {
				Debug.Log( "Ad. click" );
			}
			
			if( adState.Equals("available") ) {
				Debug.Log( "Ad. available" );
			}
			
			if( adState.Equals("fetch_failed") || adState.Equals("failed")) {
				Debug.Log( "Ad. failed" );
				modalPanel.ModalNativeBoxMessage("Unable to Mine the Block",
				                   "Must watch the entire video in order to get the reward");
				isMining = false;
			}
			
			if( adState.Equals("incentivized_result_complete") ) {
				getTapsReward();
			}
			
			if( adState.Equals("incentivized_result_incomplete") ) {
				modalPanel.ModalNativeBoxMessage("Unable to Mine the Block",
				                   "You must see the entire Ad in order to get the reward");
				isMining = false;
			}
		};
		
		Heyzap.HZIncentivizedAd.SetDisplayListener(incentivizedListener);
	}
	
	public void fetchAdvert(){
		// Rotates ad types: numAds 0, 3 and 6 pick the incentivized ad and others the
		// interstitial, so 4 % 3 = 1 gives an interstitial. showAdvert uses the same test, so the
		// ad shown matches the one fetched as long as numAds has not changed in between.
		if(VeldetoManager.numAds % 3 == 0){
			Heyzap.HZIncentivizedAd.Fetch();}
		else {
			Heyzap.HZInterstitialAd.Fetch();
		}
	}
	
	public void showAdvert(){
		if(VeldetoManager.numAds % 3 == 0){
			Heyzap.HZIncentivizedAd.Show();
		} else{
			Heyzap.HZInterstitialAd.Show();
		}
		// The increment comes after Show, so the next fetch prepares the following type in the
		// rotation.
		VeldetoManager.numAds++;
	}

	/// <summary>
	/// Maps a world position to one of eight screen cells: four horizontal bands, each split at
	/// half width, numbered from 0 at top-left to 7 at bottom-right because screen y grows upward.
	/// On an 800×1200 screen, a point at (600, 100) has y below 300 and x above 400, which gives 7.
	/// pixelHeight and pixelWidth are ints, so the band limits use integer division.
	/// </summary>
	int RectangleSplitByEightContainsScreenPoint(Vector3 position){
		if (Camera.main.WorldToScreenPoint(position).y < Camera.main.pixelHeight/4) {
			if (Camera.main.WorldToScreenPoint (position).x > Camera.main.pixelWidth / 2)
				return 7;
			else
				return 6;
		} else if (Camera.main.WorldToScreenPoint(position).y < Camera.main.pixelHeight/2) {
			if (Camera.main.WorldToScreenPoint (position).x > Camera.main.pixelWidth / 2)
				return 5;
			else
				return 4;
		} else if (Camera.main.WorldToScreenPoint(position).y < Camera.main.pixelHeight*3/4) {
			if (Camera.main.WorldToScreenPoint (position).x > Camera.main.pixelWidth / 2)
				return 3;
			else
				return 2;
		} else {
			if (Camera.main.WorldToScreenPoint (position).x > Camera.main.pixelWidth / 2)
				return 1;
			else
				return 0;
		}
	}

	// Update is called once per frame
	void Update () {
		// Runs the queued reply coroutines here on the main thread. Update first runs after Start,
		// so the text fields are found before any reply writes to them.
		DoOnMainThread.checkQueue();

		// A tap counts only when the last reply reported the net up, no mining is in progress and
		// the menu is closed.
		if (isNetUp && !isMining && !menuPanel.GetComponent<MainMenuFields>().isOpen) {
			Vector3 touchPos;
			GameObject circle;

			foreach(Touch touch in Input.touches) {
				if( touch.phase == TouchPhase.Began ) {
					touchPos = Camera.main.ScreenToWorldPoint(touch.position);
					touchPos.z = 0;
					if (   RectTransformUtility.RectangleContainsScreenPoint(panelRect, touch.position, cam)) {

						circle = (GameObject)Instantiate(Resources.Load("Circle"));
						circle.transform.position = touchPos;
						StartCoroutine(DestroyDelayed(circle));
						// With difficulty 50 each tap adds 0.02. The tap that finds the bar above
						// 0.98 starts mining instead of adding, and the bar resets so the next
						// block starts empty.
						if (progressBar.size > 0.98f) {
							isMining = true;
							blockMined();
							progressBar.size = 0.00f;
						} else {
							// An empty bar marks the first tap of a block, so the ad is fetched
							// then, ahead of the showAdvert that ends the block.
							if(progressBar.size == 0f){
								fetchAdvert();
							}
							progressBar.size += 1f / VeldetoManager.difficulty;
							// The level bar fills once across level × difficulty taps. With level
							// 4 and difficulty 50, that is 200 taps. At level 0 it stays empty, as the
							// replies draw it.
							if (VeldetoManager.level != 0) levelBar.size += 1f / VeldetoManager.level / VeldetoManager.difficulty;
						}

						// The block percent rounds while the level percent truncates, so a size of
						// 0.996 shows "100 %" for the block but "99 %" for the level.
						blockPercentage.text = (progressBar.size * 100f).ToString("F0") + " %";
						levelPercentage.text = (System.Math.Truncate(levelBar.size * 100f)).ToString() + " %";
					}
					// Stamps every touch that began, including touches outside the panel.
					taps.Add (Time.timeSinceLevelLoad);
				}
			}

			// Drops stamps that are one second old or more, so the count shown approximates the
			// taps made in the last second.
			for (int i = 0; i < taps.Count; i++) {
				if (taps[i] <= (Time.timeSinceLevelLoad - 1f) ) {
					taps.RemoveAt(i);
				}
			}

			tapsPerSecondText.text = taps.Count.ToString();
		}
	}

	public IEnumerator DestroyDelayed(GameObject gObject)
	{
		// The circle spawned by a tap lives for half a second.
		yield return new WaitForSeconds(0.5f);
		Destroy (gObject);
	}

	// It's necessary to keep connected in only one scene. Let's use homeScene to do it.
	// This method is called once when this scene becomes active
	void Awake () {
		// Awake runs before Start, so the balance request goes out before Start looks up the UI,
		// and its reply is applied later from Update.
		modalPanel = ModalPanel.Instance ();
		loadingPanel = LoadingPanel.Instance ();
		getTapsBalance();
	}
	
	private void getTapsBalance(){
		// When not connected, it connects first and takes the first received message as the cue to
		// go on. Otherwise it requests the balance at once.
		if(!VeldetoManager.isAlive){
			loadingPanel.SetActive(true);
			VeldetoManager.OnError += onError;
			VeldetoManager.OnReceive += onGetTapsBalance;
			VeldetoManager.connect();
		} else getBalance();
	}
	
	public void onGetTapsBalance(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( onGetTapsBalanceManageResponse(data) ));
	}
	
	private IEnumerator onGetTapsBalanceManageResponse(string data){
		loadingPanel.SetActive(false);
		// The handlers must come off before getBalance. Left attached, onGetTapsBalance would also
		// take the balance reply and send another balance request.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onGetTapsBalance;
		getBalance();
		yield return null;
	}
	
	/// <summary>
	/// Follows the same pattern as getTapsBalance: it connects if needed and then calls mineBlock.
	/// </summary>
	public void getTapsReward(){
		if(!VeldetoManager.isAlive){
			loadingPanel.SetActive(true);
			VeldetoManager.OnError += onError;
			VeldetoManager.OnReceive += onGetTapsReward;
			VeldetoManager.connect();
		} else mineBlock();
	}
	
	public void onGetTapsReward(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( onGetTapsRewardManageResponse(data) ));
	}
	
	private IEnumerator onGetTapsRewardManageResponse(string data){
		loadingPanel.SetActive(false);
		VeldetoManager.OnError -= onError;
		// The handler is removed first so the mine reply does not trigger mineBlock again.
		VeldetoManager.OnReceive -= onGetTapsReward;
		mineBlock();
		yield return null;
	}

	public void blockMined(){
		// next_reward is divided by 1000 and shown with three decimals, so 2500 reads "2.500".
		if(VeldetoManager.block < blockHideHelpMessages){
			string title = "Earn Rewards";
			string message = "Would you like to see an Ad for earning " + 
				(float.Parse(VeldetoManager.next_reward.ToString())/1000).ToString("F3") + " Taps Reward?";
			MobileNativeDialog dialog = new MobileNativeDialog(title, message, "Yes", "No");
			// The answer arrives in OnDialogClose, and isMining stays true until then.
			dialog.OnComplete += OnDialogClose;
		}
		else showAdvert();
	}

	private void noFunction(){
		isMining = false;
	}

	/// <summary>
	/// A result other than YES or NO leaves isMining true.
	/// </summary>
	private void OnDialogClose (MNDialogResult result) {
		//parsing result
		switch(result) {
		case MNDialogResult.YES:
			showAdvert();
			break;
		case MNDialogResult.NO:
			isMining=false;
			break;
		}
	}

	/// <summary>
	/// Sends id, username, session_id and seq taken from VeldetoManager. The reply goes to
	/// onMineBlock and failures go to onError, and whichever of the two runs removes both.
	/// </summary>
	public void mineBlock(){
		loadingPanel.SetActive(true);
		JSONClass input = new JSONClass();
		input["id"] = "mine";
		input["username"] = VeldetoManager.username;
		input["session_id"] = VeldetoManager.sessionId;
		input["seq"].AsInt = VeldetoManager.seq;
		Debug.Log ("Input: " + input["id"].Value + " " + input["username"].Value);
		VeldetoManager.OnError += onError;
		VeldetoManager.OnReceive += onMineBlock;
		VeldetoManager.send (input.ToString());
	}

	public void onMineBlock(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( mineBlockManageResponse(data) ));
	}

	/// <summary>
	/// The reply is checked only for id "ok" and for its error text. Every value shown is read from
	/// VeldetoManager's static fields.
	/// </summary>
	private IEnumerator mineBlockManageResponse(string data){
		var jsResponse = JSON.Parse(data);
		loadingPanel.SetActive(false);
		VeldetoManager.OnReceive -= onMineBlock;
		VeldetoManager.OnError -= onError;
		if (jsResponse["id"].Value.Equals ("ok")) {
			Debug.Log ("OK: " + jsResponse.ToString());
			// The balance string is parsed as a decimal, divided by 1000 and shown with N3, so
			// "12345" reads "12.345 TAP" in a culture that uses a dot as the decimal point.
			balanceText.text = ((decimal.Parse (VeldetoManager.balance)) / 1000).ToString ("N3") + " TAP";
			levelText.text = VeldetoManager.level.ToString ();
			blockText.text = VeldetoManager.block.ToString ();
			difficultyText.text = VeldetoManager.difficulty.ToString ();
			rewardText.text = (float.Parse (VeldetoManager.next_reward.ToString ()) / 1000).ToString ("N3") + " TAP";
			
			// Level 0 is handled apart to avoid dividing by zero. Otherwise the bar shows the
			// steps done, so level 4 with stepsToLevel 1 gives 0.75, shown as "75 %".
			if (VeldetoManager.level == 0) {
				levelBar.size = 0f;
				levelPercentage.text = "0 %";
			} else {
				levelBar.size = (float)(VeldetoManager.level - VeldetoManager.stepsToLevel) / VeldetoManager.level;
				levelPercentage.text = (levelBar.size * 100f).ToString ("F0") + " %";
			}

			blockProgress.text = "Block #" + VeldetoManager.block + " progress";
			levelProgress.text = "Level " + VeldetoManager.level  + " progress";

			nodesText.text = VeldetoManager.nodes.ToString();
			usernameText.text = "@" + VeldetoManager.username;
			
			// Only "green" and "orange" count as up. Any other value stops taps from counting
			// until the next reply.
			switch (VeldetoManager.netStatus) {
			case "green":
				isNetUp = true;
				netStatusImage.color = new Color32 (80, 191, 130, 255);
				netStatusText.color = new Color32 (80, 191, 130, 255);
				netStatusIconText.text = "\uF058";
				break;
			case "orange":
				isNetUp = true;
				netStatusImage.color = new Color32 (255, 208, 0, 255);
				netStatusText.color = new Color32 (255, 208, 0, 255);
				netStatusIconText.text = "\uF058";
				break;
			default:
				isNetUp = false;
				netStatusImage.color = new Color32 (250, 100, 100, 255);
				netStatusText.color = new Color32 (250, 100, 100, 255);
				netStatusIconText.text = "\uF06A";
				break;
			}
			netStatusMessageText.text = VeldetoManager.netMessage;
			animator.SetBool("netStatus", isNetUp);
			// A level bar of exactly 0 plays the level-up message; that covers every reply at
			// level 0 and any reply where stepsToLevel equals level. Otherwise the message names
			// block − 1, so block 8 reads "Block #7 mined".
			if(animator.GetBool("netStatus")){
				if(levelBar.size == 0f){
					netStatusImage.color = new Color32 (80, 191, 130, 255);
					netStatusIconText.text = "\uF058";
					netStatusMessageText.text = " Congratulations!!! Level UP!!";
					animator.SetTrigger("leveUp");
				} else{
					netStatusImage.color = new Color32 (74, 136, 198, 255);
					netStatusIconText.text = "\uF00A";
					netStatusMessageText.text = " Block #" + (VeldetoManager.block - 1) + " mined!! Well done!!";
					animator.SetTrigger("blockMined");
				}
			}

			// reward is shown the same way as next_reward, divided by 1000 with three decimals.
			if(VeldetoManager.block < blockHideHelpMessages) modalPanel.ModalNativeBoxMessage("Reward",
			                                 "You have earned " +
			                                 (float.Parse (VeldetoManager.reward.ToString()) / 1000).ToString("F3") +
			                                 " Taps Reward");

			// showBanner keeps later replies in this scene from showing the banner again.
			if(VeldetoManager.block >= blockHideHelpMessages && !showBanner){
				Heyzap.HZBannerAd.ShowWithOptions(new Heyzap.HZBannerShowOptions {
					Position = "bottom"
				});
				showBanner = true;
			}
		} else {
			Debug.Log ("KO: " + jsResponse.ToString());
			modalPanel.ModalNativeBoxMessage("Unable to Mine the Block", jsResponse["error"]);
		}
		// Cleared on both outcomes so that taps resume.
		isMining = false;
		
		yield return null;
	}

	/// <summary>
	/// Has the same shape as mineBlock, with id "balance" and its own reply handler.
	/// </summary>
	public void getBalance(){
		loadingPanel.SetActive(true);
		JSONClass input = new JSONClass();
		input["id"] = "balance";
		input["username"] = VeldetoManager.username;
		input["session_id"] = VeldetoManager.sessionId;
		input["seq"].AsInt = VeldetoManager.seq;
		Debug.Log ("Input: " + input["id"].Value + " " + input["username"].Value);
		VeldetoManager.OnError += onError;
		VeldetoManager.OnReceive += onGetBalance;
		VeldetoManager.send (input.ToString());
	}
	
	public void onGetBalance(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( getBalanceManageResponse(data) ));
	}
	
	/// <summary>
	/// Repeats the display update of mineBlockManageResponse but has no animation triggers or
	/// reward modal, and leaves isMining unchanged.
	/// </summary>
	private IEnumerator getBalanceManageResponse(string data){
		var jsResponse = JSON.Parse(data);
		loadingPanel.SetActive(false);
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onGetBalance;
		if (jsResponse["id"].Value.Equals ("ok")) {
			Debug.Log ("OK: " + jsResponse.ToString());
			balanceText.text = ((decimal.Parse (VeldetoManager.balance)) / 1000).ToString ("N3") + " TAP";
			levelText.text = VeldetoManager.level.ToString ();
			blockText.text = VeldetoManager.block.ToString ();
			difficultyText.text = VeldetoManager.difficulty.ToString ();
			rewardText.text = (float.Parse (VeldetoManager.next_reward.ToString ()) / 1000).ToString ("N3") + " TAP";
			
			if (VeldetoManager.level == 0) {
				levelBar.size = 0f;
				levelPercentage.text = "0 %";
			} else {
				levelBar.size = (float)(VeldetoManager.level - VeldetoManager.stepsToLevel) / VeldetoManager.level;
				levelPercentage.text = (levelBar.size * 100f).ToString ("F0") + " %";
			}
			
			blockProgress.text = "Block #" + VeldetoManager.block + " progress";
			levelProgress.text = "Level " + VeldetoManager.level  + " progress";
			
			nodesText.text = VeldetoManager.nodes.ToString();
			usernameText.text = "@" + VeldetoManager.username;
			
			switch (VeldetoManager.netStatus) {
			case "green":
				isNetUp = true;
				netStatusImage.color = new Color32 (80, 191, 130, 255);
				netStatusText.color = new Color32 (80, 191, 130, 255);
				netStatusIconText.text = "\uF058";
				break;
			case "orange":
				isNetUp = true;
				netStatusImage.color = new Color32 (255, 208, 0, 255);
				netStatusText.color = new Color32 (255, 208, 0, 255);
				netStatusIconText.text = "\uF058";
				break;
			default:
				isNetUp = false;
				netStatusImage.color = new Color32 (250, 100, 100, 255);
				netStatusText.color = new Color32 (250, 100, 100, 255);
				netStatusIconText.text = "\uF06A";
				break;
			}
			netStatusMessageText.text = VeldetoManager.netMessage;
			animator.SetBool("netStatus", isNetUp);

			if(VeldetoManager.block >= blockHideHelpMessages && !showBanner){
				Heyzap.HZBannerAd.ShowWithOptions(new Heyzap.HZBannerShowOptions {
					Position = "bottom"
				});
				showBanner = true;
			}
		} else {
			Debug.Log ("KO: " + jsResponse.ToString());
			modalPanel.ModalNativeBoxMessage("Unable to Get Tap Server Balance", jsResponse["error"]);
		}
		
		yield return null;
	}

	/// <summary>
	/// Errors also go through the main-thread queue, like replies.
	/// </summary>
	public void onError(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( onErrorManageResponse(data) ));
	}
	
	/// <summary>
	/// Every handler of the scene comes off, and the modal's OnComplete then goes back to the Main
	/// scene.
	/// </summary>
	private IEnumerator onErrorManageResponse(string data){
		loadingPanel.SetActive(false);
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onGetTapsBalance;
		VeldetoManager.OnReceive -= onGetTapsReward;
		VeldetoManager.OnReceive -= onMineBlock;
		VeldetoManager.OnReceive -= onGetBalance;
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage("VeldeTo Session Lost",
		                                 data);
		yield return null;
	}
	
	private void onErrorFunction(){
		Application.LoadLevel("Main");
	}

	/// <summary>
	/// Forwards the click to the menu's MainMenuFields, whose isOpen also gates taps in Update.
	/// </summary>
	public void onMenuClick(){
		menuPanel.GetComponent<MainMenuFields> ().menuClick ();
	}
}
