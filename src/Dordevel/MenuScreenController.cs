/*
 * Runs the main menu as a stack of button panels. Start wires each button's click handler, and
 * most handlers either switch the visible panel through ShowButtons or call the GameController
 * singleton, usually logging an analytics event as well. ShowButtons records the shown index in
 * currentButtonsLevel, which the Back handler reads to step one panel down. ShowMain, ShowOnline
 * and ShowInvite select panels 0, 2 and 3, and the Play button selects panel 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Dordevel
{
    public class MenuScreenController : MonoBehaviour
    {
        public Button AuthButton;
        public Image RoomProgressBar;
        public Text userName;
        public Text RoomStatus;
        public GameObject[] MenuButtons;
        public GameObject soundToggle;
        public Button PlayButton;
        public Button OnlineButton;
        public Button OfflineButton;
        public Button FastMatchButton;
        public Button ViewInvitesButton;
        public Button InviteFriendsButton;
        public Button Invite1Friend;
        public Button Invite2Friend;
        public Button BackButton;
        public Button AchievementButton;
        public Button RatingButton;

        /// <summary>
        /// Index of the panel last passed to ShowButtons; it starts at 0, so Back before any switch
        /// clamps -1 to 0 and stays on panel 0.
        /// </summary>
        private int currentButtonsLevel = 0;

        /// <summary>
        /// Activates only the MenuButtons entry at index num and deactivates every other one; an
        /// index at or past the array length leaves every panel hidden.
        /// </summary>
        void ShowButtons(int num)
        {
            // Back is shown only for panels above 2, so with the indices used here it appears on
            // panel 3 alone.
            BackButton.gameObject.SetActive(num > 2);
            currentButtonsLevel = num;
            for (int i = 0; i < MenuButtons.Length; ++i)
            {
                MenuButtons[i].SetActive(i == num);
            }
        }

        public void ShowMain()
        {
            ShowButtons(0);
        }

        public void ShowOnline()
        {
            ShowButtons(2);
        }

        public void ShowInvite()
        {
            ShowButtons(3);
        }

        void ShowOtherButtons(bool state)
        {
            soundToggle.SetActive(state);
        }


        // Use this for initialization
        void Start()
        {
            PlayButton.onClick.AddListener(() =>
            {
                ShowButtons(1);
            });


            OnlineButton.onClick.AddListener(() =>
            {
                // When the user is not authenticated, Autentificate is called instead of opening
                // the online panel, and the menu stays on its current panel.
                if (GameController.instance.UserAuthenticated.Value)
                {
                    Analytics.CustomEvent("OnlineButton", new Dictionary<string, object>{});

                    ShowButtons(2);
                    GameController.instance.adscontrol.ShowInterstitial();

                }
                else
                {
                    GameController.instance.Autentificate();
                }
            });

            OfflineButton.onClick.AddListener(() =>
            {
                Analytics.CustomEvent("OfflineButton", new Dictionary<string, object>{});
            });

            FastMatchButton.onClick.AddListener(() =>
            {
                GameController.instance.StartQuickGame();
                
                Amplitude.Instance.logEvent("FastMatch");
            });

            ViewInvitesButton.onClick.AddListener(()=>
            {
                GameController.instance.ShowInvites();
                
                Amplitude.Instance.logEvent("ShowInvites");
            });

            InviteFriendsButton.onClick.AddListener(()=>
            {
                ShowInvite();
                
                Amplitude.Instance.logEvent("Invite");
            });

            Invite1Friend.onClick.AddListener( () =>
            {
                GameController.instance.Invite1Friends();

                Amplitude.Instance.logEvent("Invite");
            });

            Invite2Friend.onClick.AddListener(()=>
            {
                GameController.instance.Invite2Friends();

                Amplitude.Instance.logEvent("Invite");
            });

            BackButton.onClick.AddListener(()=>{
                // Steps one panel down. For example, from 3 it shows 2, which also hides Back
                // again because 2 is not above 2; the lower bound keeps the index from going below
                // 0.
                ShowButtons(Mathf.Clamp(currentButtonsLevel-1,0,MenuButtons.Length));
            });

            RatingButton.onClick.AddListener(()=>{
                GameController.instance.ShowRatings();
            });

            AchievementButton.onClick.AddListener(()=>{
                GameController.instance.ShowAchievements();
            });

        }
    }
}
