/*
 * A dialog listing the bodies of one star. Assigning Star rebuilds the rows from a hidden
 * template, one row per body marked ShowOnList. Each frame the scan-all label shows the average
 * discovered percent across all bodies. The close button raises RaiseDialogClosedEvent with the
 * current star, then hides the dialog.
 */
using System;
using System.Linq;
using LORVEVEX.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class StarDetailsDialog : MonoBehaviour {
        [Header("Parameters")]
        [SerializeField] private GalaxyStar star;

        [Header("Configuration")] 
        [SerializeField] private Transform rowTemplate;
        [SerializeField] private Text windowTitle;
        [SerializeField] private Button scanAllButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Text scanAllStatus;

        public event EventHandler<GalaxyStar> RaiseDialogClosedEvent;

        /// <summary>
        /// Every assignment redraws, and Redraw reads the star's name, so the value must not be
        /// null.
        /// </summary>
        public GalaxyStar Star {
            get => star;
            set {
                star = value;
                Redraw();
            }
        }

        void Start() {
            closeButton.onClick.AddListener(() => {
                RaiseDialogClosedEvent?.Invoke(this, star);
                gameObject.SetActive(false);
            });
        }

        private void Update() {
            if (star == null) {
                return;
            }

            // The average is floored to a whole percent: bodies at 50 and 75 average 62.5, shown
            // as 62%. Row percentages set in Redraw are not refreshed here.
            var scanAllPercent = Mathf.FloorToInt(star.Bodies.AverageOrZero(b => b.DiscoveredPercent));
            scanAllStatus.text = $"{scanAllPercent}%";
        }

        public void Redraw() {
            windowTitle.text = star.StarName;
            // Every sibling of the template is destroyed, so the template's parent must hold only
            // rows. The template stays but is hidden, so it is not shown as a row. Destroyed rows
            // linger until the end of the frame.
            rowTemplate.parent.Children()
                .Where(c => c.transform != rowTemplate)
                .ForEach(c => GameObject.Destroy(c.gameObject));
            rowTemplate.gameObject.SetActive(false);

            foreach (var body in star.Bodies) {
                if (!body.ShowOnList) continue;
                var newRow = Instantiate(rowTemplate, rowTemplate.parent).GetComponent<StarDetailsPlanetRow>();
                newRow.NameText.text = body.Name;
                newRow.DescriptionText.text = body.Description;
                newRow.ScanStatusText.text = $"{body.DiscoveredPercent}%";
                newRow.Image.color = body.ImageColor;
                // Each row's image gets a random roll between 0 and 359 degrees, which changes on
                // every redraw.
                newRow.Image.transform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 359f));
                newRow.gameObject.SetActive(true);
            }
        }
    }
}
