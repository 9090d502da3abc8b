/*
 * Spins a globe and fades UI markers in and out as the points they follow rotate through a band of
 * yaw. In play mode, Update rotates the globe and starts show or hide coroutines on each marker.
 * In edit mode, ExecuteInEditMode lets Update snap each point onto a sphere of radius 0.5, facing
 * outward with yaw only. The flags on each point keep its animations from overlapping.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class World : MonoBehaviour {

    [System.Serializable]
    public class WorldPointData {
        public Transform tranform;
        public bool isVisible;
        public Image image;
        public bool isAnimating;

        /// <summary>
        /// Over 0.3 seconds, fades alpha from 0 to 1 and scales from 0.3 to 0.7. isAnimating stays
        /// true throughout, so Update does not start a competing animation. The end values are set
        /// after the loop because the last frame's fraction may fall short of 1.
        /// </summary>
        public IEnumerator makeVisible() {
            isVisible = true;
            isAnimating = true;
            float start = Time.time;
            float duration = 0.3f;
            float end = start + duration;
            while (Time.time < end) {
                image.color = new Color(1,1,1, Mathf.Lerp(0, 1, (Time.time - start)/duration));
                image.rectTransform.localScale = Vector3.Lerp(Vector3.one * 0.3f, Vector3.one * 0.7f, (Time.time - start)/duration);
                yield return new WaitForEndOfFrame();
            }

            image.rectTransform.localScale = Vector3.one * 0.7f;
            image.color = new Color(1,1,1,1);
            isAnimating = false;
        }

        /// <summary>
        /// Mirrors makeVisible: alpha goes from 1 to 0 and scale from 0.7 to 0.3 over 0.3 seconds,
        /// then both snap to their end values.
        /// </summary>
        public IEnumerator makeHidden() {
            isVisible = false;
            isAnimating = true;
            float start = Time.time;
            float duration = 0.3f;
            float end = start + duration;
            while (Time.time < end) {
                image.color = new Color(1,1,1, Mathf.Lerp(1, 0, (Time.time - start)/duration));
                image.rectTransform.localScale = Vector3.Lerp(Vector3.one * 0.7f, Vector3.one * 0.3f, (Time.time - start)/duration);
                yield return new WaitForEndOfFrame();
            }

            image.rectTransform.localScale = Vector3.one * 0.3f;
            image.color = new Color(1,1,1,0);
            isAnimating = false;
        }

    }

    public WorldPointData[] points;

    /// <summary>
    /// On each enable, every marker is reset to hidden and transparent. Its scale is left as it
    /// was.
    /// </summary>
    void OnEnable() {
        foreach(WorldPointData point in points) {
            point.isVisible = false;
            point.isAnimating = false;
            point.image.color = new Color(1,1,1,0);
        }
    }

    /// <summary>
    /// Draws a yellow sphere of radius 0.1 at each point in the scene view.
    /// </summary>
    void OnDrawGizmos() {
        Gizmos.color = Color.yellow;

        foreach(WorldPointData point in points) {
            Gizmos.DrawSphere(point.tranform.position, 0.1f);
        }
    }

    void Update() {

        if (Application.isPlaying) {
            // Turns 40 degrees per second, which is one full turn in about 9 seconds.
            transform.Rotate(Vector3.up, 40 * Time.deltaTime );
            foreach(WorldPointData point in points) {
                
                if (!point.isVisible && !point.isAnimating) {
                    // eulerAngles.y runs from 0 to 360. A point fades in inside (110, 230) and
                    // fades out once above 230. For example, at 120 it appears, past 230 it hides,
                    // and after wrapping to 0 it stays hidden until it passes 110 again.
                    if (point.tranform.eulerAngles.y > 110 && point.tranform.eulerAngles.y < 230) {
                        StartCoroutine(point.makeVisible());
                    }
                }
                
                if (point.isVisible && !point.isAnimating) {
                    if (point.tranform.eulerAngles.y > 230 ) {
                        StartCoroutine(point.makeHidden());
                    }
                }

                // The marker follows the point's x and y, with z fixed at 1.
                point.image.rectTransform.position = new Vector3(point.tranform.position.x, point.tranform.position.y, 1);
            }
        }
        else {
            foreach(WorldPointData point in points) {
                // Normalising and halving places each point 0.5 from the globe's centre in local
                // space, so (3,0,4) becomes (0.3,0,0.4).
                point.tranform.localPosition = Vector3.Normalize(point.tranform.localPosition) / 2;
                // Looks at the point mirrored away from the centre, so the point faces outward
                // along its radius.
                point.tranform.LookAt(2 * point.tranform.position - transform.position);
                // Zeroes pitch and roll so that only yaw remains, which is the angle Update tests.
                point.tranform.eulerAngles = new Vector3(0, point.tranform.eulerAngles.y, 0);
            }
        }        
    }

}
