/*
 * Gives a ship a cheap look-ahead obstacle check. A camera aimed along the ship's velocity renders
 * about once every 0.3 seconds, and each frame is read back as a 24×24 grid split into nine 8×8
 * zones. If anything lands in the centre zone, HasObstacle turns on and SteeringInput points
 * toward the emptiest zone; otherwise both are cleared. Update keeps the aim and view depth
 * matched to the Steering component in the parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipSystems;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LORVEVEX.AI {
  [RequireComponent(typeof(Camera))]
  public class NavCamera : MonoBehaviour {
    /// <summary>
    /// Rectangles are in pixel coordinates with y growing upward, matching the bottom-to-top row
    /// order of GetPixels, so y 16..23 is the top row of zones.
    /// </summary>
    private static readonly Dictionary<Zone, RectInt> ZoneRects = new Dictionary<Zone, RectInt>() {
      { Zone.BottomLeft, new RectInt(0, 0, 8, 8) },
      { Zone.BottomCenter, new RectInt(8, 0, 8, 8) },
      { Zone.BottomRight, new RectInt(16, 0, 8, 8) },
      { Zone.CenterLeft, new RectInt(0, 8, 8, 8) },
      { Zone.CenterCenter, new RectInt(8, 8, 8, 8) },
      { Zone.CenterRight, new RectInt(16, 8, 8, 8) },
      { Zone.TopLeft, new RectInt(0, 16, 8, 8) },
      { Zone.TopCenter, new RectInt(8, 16, 8, 8) },
      { Zone.TopRight, new RectInt(16, 16, 8, 8) },
    };
    /// <summary>
    /// The unit steering direction used when a zone is the emptiest; the centre maps to no
    /// steering.
    /// </summary>
    private static readonly Dictionary<Zone, Vector2> ZoneControls = new Dictionary<Zone, Vector2>() {
      { Zone.BottomLeft, new Vector2(-1, -1) },
      { Zone.BottomCenter, new Vector2(0, -1) },
      { Zone.BottomRight, new Vector2(1, -1) },
      { Zone.CenterLeft, new Vector2(-1, 0) },
      { Zone.CenterCenter, new Vector2(0, 0) },
      { Zone.CenterRight, new Vector2(1, 0) },
      { Zone.TopLeft, new Vector2(-1, 1) },
      { Zone.TopCenter, new Vector2(0, 1) },
      { Zone.TopRight, new Vector2(1, 1) },
    };
    private readonly Dictionary<Zone, int> occupiedPixelCount = new Dictionary<Zone, int>();

    private Camera navCamera;
    
    public bool HasObstacle { get; private set; }

    public Vector2 SteeringInput { get; private set; } = Vector2.zero;
    private Steering steering;

    void Start() {
      navCamera = GetComponent<Camera>();
      steering = GetComponentInParent<Steering>();
      StartCoroutine(ToggleCamera());
    }

    /// <summary>
    /// A random start delay of up to one second spreads the renders of many cameras across frames.
    /// After that the camera is switched on every 0.3 s, and OnPostRender switches it off after one
    /// render.
    /// </summary>
    private IEnumerator ToggleCamera() {
      navCamera.enabled = false;
      yield return new WaitForSeconds(UnityEngine.Random.value);
      while (true) {
        navCamera.enabled = true;

        yield return new WaitForSeconds(0.3f);
      }
    }

    void Update() {
      // The far plane reaches one and a half seconds of travel at the current forward speed, but
      // never comes closer than the near plane.
      navCamera.farClipPlane = Math.Max(navCamera.nearClipPlane, Math.Abs(steering.calcForwardSpeed()) * 1.5f);
      navCamera.transform.LookAt(transform.position + (steering.calcLocalVelocity().normalized * 1000), transform.parent.up);
    }

    private void OnPostRender() {
      if (!navCamera.enabled) {
        return;
      }
      
      // Copies a 24×24 block of the camera's target texture into a temporary texture, which is
      // destroyed as soon as its pixels are copied.
      var tex = new Texture2D(24, 24, TextureFormat.RGB24, false);
      var rect = new Rect(0, 0, 24 ,24);
      RenderTexture.active = navCamera.targetTexture;
      tex.ReadPixels(rect, 0, 0);
      tex.Apply();
      RenderTexture.active = null;
      
      var pixels = tex.GetPixels();
      Destroy(tex);
      foreach (var zoneRect in ZoneRects) {
        var occupiedPixels = 0;
        foreach (var coordinate in zoneRect.Value.allPositionsWithin) {
          // Any nonzero red value marks a pixel as occupied; the flat index is row times width
          // plus column.
          if (pixels[coordinate.y * 24 + coordinate.x].r > 0) {
            occupiedPixels++;
          }
        }

        occupiedPixelCount[zoneRect.Key] = occupiedPixels;
      }

      if (occupiedPixelCount[Zone.CenterCenter] == 0) {
        SteeringInput = Vector2.zero;
        HasObstacle = false;
      }
      else {
        // Picks the zone with the fewest occupied pixels. For example, centre 12, TopLeft 0 and
        // the rest higher gives (-1, 1), which steers up and to the left.
        var concentration = occupiedPixelCount.OrderBy(a => a.Value).First().Key;
        SteeringInput = ZoneControls[concentration];
        HasObstacle = true;
      }

      navCamera.enabled = false;
    }

    private enum Zone {
      BottomLeft,
      BottomRight,
      BottomCenter,
      CenterLeft,
      CenterRight,
      CenterCenter,
      TopLeft,
      TopRight,
      TopCenter,
    }
  }
}
