/*
 * Handles the settings screen's button callbacks by opening web pages in the browser or a feedback
 * mail draft. The feedback button shows a modal with three answers, which lead to help, mail or
 * nothing. Awake caches the shared modal panel and hides the banner ad, and Update drains queued
 * main-thread work each frame.
 */
using UnityEngine;
using Heyzap;
using UnityEngine.UI;

public class settingsScene : MonoBehaviour {
    public Transform menuPanel;

    ModalPanel modalPanel;

	public settingsScene() 
	{	
	}

    public void OnHelpClick() {
        Application.OpenURL("http://help.vendor.example");
    }

    public void OnEarnClick() {
        Application.OpenURL("https://vendor.example/earn");
    }

    public void OnExchangeClick() {
        Application.OpenURL("http://help.vendor.example/category/23-exchange");
    }

    public void OnHappyClick() {
		
	}
    public void OnConfusedClick() {
        OnHelpClick();
    }
    public void OnUnhappyClick() {
        ContactVeldetoTeam();
    }




    public void ContactVeldetoTeam() {
        string email = "info@vendor.example";
        string subject = "Feedback";

        
        // The subject is appended without URL escaping, so it must stay free of spaces and
        // reserved characters.
        Application.OpenURL("mailto:" + email + "?subject=" + subject);
    }


    public void feedbackClick() {
        // modalPanel is assigned only in Awake, so this relies on Awake having run.
        modalPanel.ModalNativeFeedback("Feedback", "How do you feel about Veldeto?", "Happy", "Confused", "Unhappy", "Cancel");
    }


    public void onMenuClick() {
			menuPanel.GetComponent<MainMenuFields> ().menuClick ();
	}
		
	void Awake() {
		modalPanel = ModalPanel.Instance ();
        HZBannerAd.Hide(); // hide ads on this scene
    }


    public void showMediationTestSuite() {
        HeyzapAds.ShowMediationTestSuite();
    }

    public void Update()
    {
        // The queue is checked only while this component is active.
        DoOnMainThread.checkQueue();
    }
}
