/*
 * Shows the player ship's credit balance and a temporary coloured label with the recent change. It
 * follows the player ship stream and caches that ship's CreditsHolder. Each frame it prints the
 * balance. When the balance differs from the last seen value, the label shows the total change
 * since it appeared and stays up for 5 s after the latest change. With no ship or no holder, the
 * text is blank.
 */
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    [RequireComponent(typeof(Text))]
    public class CreditsText : MonoBehaviour
    {
        private const float DELTA_SHOW_PERIOD = 5.0f;

        [SerializeField]
        private Text deltaText;

        private Text text;
        private CreditsHolder creditsHolder;

        private int previousCreditsValue;
        private int creditsValueWhenDeltaWasShown;
        private float deltaHideTime;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        void Awake()
        {
            text = GetComponent<Text>();
        }

        // Use this for initialization
        void Start()
        {
            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip));
        }

        // Update is called once per frame
        void Update()
        {
            if (creditsHolder == null)
            {
                text.text = "";
                return;
            }

            text.text = "Credits: " + TextFormatter.FormatPriceValue(creditsHolder.Credits);

            if (creditsHolder.Credits != previousCreditsValue)
            {
                if (!deltaText.gameObject.activeSelf)
                {
                    // The baseline is taken only while the label is hidden, so changes in quick
                    // succession add up. For example, 100 then 80 then 90 within 5 s shows a
                    // change of −10 measured from 100.
                    creditsValueWhenDeltaWasShown = previousCreditsValue;
                }

                deltaText.gameObject.SetActive(true);

                var creditsChange = creditsHolder.Credits - creditsValueWhenDeltaWasShown;
                // A net change of zero uses the negative colour, and only positive changes get a
                // "+".
                var beginningColor = creditsChange <= 0 ? TextFormatter.BeginNegativeColor : $"{TextFormatter.BeginPositiveColor}+";
                deltaText.text = beginningColor + TextFormatter.FormatPriceValue(creditsChange) + "</color>";

                // Each new change restarts the 5 s countdown from now.
                deltaHideTime = Time.time + DELTA_SHOW_PERIOD;

                previousCreditsValue = creditsHolder.Credits;
            }

            if (Time.time >= deltaHideTime && deltaText.gameObject.activeSelf)
            {
                deltaText.gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            disposables.Dispose();
        }

        void OnNextPlayerShip(PlayerShip nextPlayerShip)
        {
            if (nextPlayerShip == null)
            {
                creditsHolder = null;
            }
            else
            {
                creditsHolder = nextPlayerShip.GetComponent<CreditsHolder>();
                // Seeding the previous value when the ship changes stops a switch between ships
                // from showing as a credit change.
                if (creditsHolder != null) previousCreditsValue = creditsHolder.Credits;
            }
        }
    }
}
