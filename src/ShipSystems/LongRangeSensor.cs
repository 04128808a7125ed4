/*
 * Turns Sensor detection events into anomaly entries keyed by radar target name. A Detected status
 * adds an entry, and any other status removes the entry along with its marker. Only on the
 * player's ship does a new entry get an on-screen marker image and a sound. Each frame on the
 * player ship, entries whose object has been destroyed are dropped. Each drawn marker is then
 * moved to its target's projected canvas position, or hidden when the target is behind the camera.
 * Start subscribes to the sensor and OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LORVEVEX.ShipSystems
{
    public class LongRangeSensor : MonoBehaviour
    {
        /// <summary>
        /// Holds at most one entry per name, so a second target with the same name is ignored while
        /// the first entry is held.
        /// </summary>
        private readonly Dictionary<string, Anomaly> detectedAnomalies = new Dictionary<string, Anomaly>();
        private Canvas canvas;
        private Sensor sensor;

        private void Start()
        {
            canvas = EntityManagers.Instance.Canvas;
            sensor = GetComponent<Sensor>();
            sensor.RaiseDetectionEvent += OnDetectionEvent;
        }

        /// <summary>
        /// Any status other than the four handled values throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnDetectionEvent(object sender, DetectionEvent detectionEvent)
        {
            switch (detectionEvent.CurrentStatus)
            {
                case DetectionStatus.Acquired:
                case DetectionStatus.SemiDetected:
                case DetectionStatus.NotDetected:
                    DestroyAnomaly(detectionEvent.KnownObject.RadarTarget.name);
                    break;
                case DetectionStatus.Detected:
                    CreateAndDetectAnomaly(detectionEvent.KnownObject.RadarTarget);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void CreateAndDetectAnomaly(RadarTarget target)
        {
            // Skips names it already holds, so repeated Detected events neither create extra
            // markers nor replay the sound.
            if (!detectedAnomalies.ContainsKey(target.name))
            {
                var anomaly = new Anomaly(target.gameObject);
                detectedAnomalies.Add(target.name, anomaly);
                // Only the player's ship shows the marker and plays the sound; others just collect.
                if (GetComponent<PlayerShip>() != null)
                {
                    detectAnomaly(anomaly);
                }
            }
        }

        private void OnDestroy()
        {
            if (sensor != null)
            {
                sensor.RaiseDetectionEvent -= OnDetectionEvent;
            }
        }

        private void Update()
        {
            // Runs only on the player's ship, so anomalies collected by other ships are never
            // drawn or cleaned up here.
            if (!EntityManagers.Instance.PlayerShipPresent || EntityManagers.Instance.PlayerShip != gameObject)
            {
                return;
            }

            // Cleanup runs before drawing, so no marker is placed for an object that has already
            // been destroyed.
            removeAnomaliesForDestroyedObjects();

            foreach (var anomaly in detectedAnomalies.Values
                .Where(a => a.isDetected && !a.isAcquired))
            {
                var camera = EntityManagers.Instance.starshipCameraControl.Camera;
                var posInViewport = camera.WorldToViewportPoint(anomaly.detectedObject.transform.position);

                // A positive z means the target is in front of the camera. Viewport coordinates
                // run from 0 to 1. Subtracting 0.5 centres them, and multiplying by the
                // CanvasScaler reference resolution converts them to canvas-local units. For
                // example, x 0.75 on a 1920-wide reference gives 0.25 * 1920 = 480.
                if (posInViewport.z > 0)
                {
                    posInViewport.x -= 0.5f;
                    posInViewport.y -= 0.5f;
                    posInViewport.x *= canvas.GetComponent<CanvasScaler>().referenceResolution.x;
                    posInViewport.y *= canvas.GetComponent<CanvasScaler>().referenceResolution.y;
                    posInViewport.z = 0;

                    anomaly.imageOnCanvas.transform.localPosition = posInViewport;
                    anomaly.imageOnCanvas.enabled = true;
                }
                else
                {
                    anomaly.imageOnCanvas.enabled = false;
                }

                // Repeats the write from the visible branch. For a target behind the camera, it
                // stores the raw viewport point while the image stays disabled.
                anomaly.imageOnCanvas.transform.localPosition = posInViewport;
            }
        }

        private void removeAnomaliesForDestroyedObjects()
        {
            // Names are gathered first and removed after the loop, because DestroyAnomaly removes
            // entries from the dictionary being iterated.
            var namesToDestroy = new List<string>();
            foreach (var anomaly in detectedAnomalies.Values)
            {
                // Unity's overloaded == makes a destroyed GameObject compare equal to null.
                if (anomaly.detectedObject == null)
                {
                    namesToDestroy.Add(anomaly.name);
                }
            }
            namesToDestroy.ForEach(DestroyAnomaly);
        }

        private void DestroyAnomaly(string anomalyName)
        {
            // Removing a name that is not held does nothing. The image is destroyed only if one
            // was created, which happens only on the player's ship.
            if (detectedAnomalies.ContainsKey(anomalyName)
                && detectedAnomalies[anomalyName].imageOnCanvas != null)
            {
                Destroy(detectedAnomalies[anomalyName].imageOnCanvas.gameObject);
            }

            detectedAnomalies.Remove(anomalyName);
        }

        private void detectAnomaly(Anomaly anomaly)
        {
            var sound = GuiConfiguration.instance.AnomalyDetectedSound;
            // The time check keeps the sound silent during the first second of play. The isPlaying
            // check prevents overlapping plays when several anomalies appear together.
            if (Time.time > 1f && sound != null && !sound.isPlaying)
            {
                sound.Play();
            }

            // The marker is a new instance of the configured prefab, parented under the canvas.
            // detect stores the marker and sets isDetected, which makes Update draw it.
            anomaly.detect(UnityEngine.Object.Instantiate(
                GuiConfiguration.instance.AnomalyImagePrefab,
                canvas.transform
            ));
        }

        /// <summary>
        /// Tracks one detected object. It keeps the name captured at construction, which stays
        /// usable as the dictionary key after the object is destroyed. It also keeps the marker
        /// image once one is assigned, plus its state flags.
        /// </summary>
        private class Anomaly
        {
            public Anomaly(GameObject detectedObject)
            {
                this.detectedObject = detectedObject;
                name = detectedObject.name;
            }

            public GameObject detectedObject { get; }
            public Image imageOnCanvas { get; private set; }
            public bool isAcquired { get; private set; }

            public bool isDetected { get; private set; }
            public string name { get; }

            public void detect(Image imageOnCanvasToDetect)
            {
                imageOnCanvas = imageOnCanvasToDetect;
                isDetected = true;
            }
        }
    }
}
