/*
 * Places a widget's transform into a layout GameObject found by name, at a sibling index chosen
 * from the layoutPosition values of widgets already there.
 */
using UnityEngine;

namespace LORVEVEX.ShipHUD.HUDWidget
{
    public class Widget:MonoBehaviour
    {
        public string layoutName;
        public int layoutPosition;

        protected void addToLayout(Transform element, string targetLayout, int targetPosition)
        {
            // GameObject.Find searches by name, and a missing layout is only logged, so the
            // element stays where it was.
            GameObject layout = GameObject.Find(targetLayout);
            if (layout == null)
            {
                Debug.LogErrorFormat("Layout with name {0} does not exists", targetLayout);
            }
            else
            {
                var position = 0;
                // Counts widgets until the first one with a larger position. Existing positions
                // 10, 20, 40 with target 30 give index 2, and equal positions go after.
                foreach (Widget widget in layout.GetComponentsInChildren<Widget>())
                {
                    if (widget.getLayoutPosition() > targetPosition)
                    {
                        break;
                    }
                    position++;
                }

                element.SetParent(layout.transform, false);
                element.SetSiblingIndex(position);
            }
        }

        protected virtual int getLayoutPosition()
        {
            // Subclasses can override this to report a position other than the serialized one
            // while others place themselves.
            return layoutPosition; //use serialized value
        }

        public virtual void addSelfToLayout()
        {
            addToLayout(transform, layoutName, layoutPosition);
        }
    }
}
