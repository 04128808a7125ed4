// Stand-in for the Unity engine: Rect, RectInt (with its position enumerator) and RectOffset.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public float x { get => m_x; set => m_x = value; }
        public float y { get => m_y; set => m_y = value; }
        public float width { get => m_width; set => m_width = value; }
        public float height { get => m_height; set => m_height = value; }
        public Vector2 position { get => new Vector2(m_x, m_y); set { m_x = value.x; m_y = value.y; } }
        public Vector2 size { get => new Vector2(m_width, m_height); set { m_width = value.x; m_height = value.y; } }
        public Vector2 center => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);
        /// <summary>
        /// Unity's xMin, yMin, xMax and yMax can also be set, which moves that edge and keeps the
        /// opposite one; here they are read-only.
        /// </summary>
        public float xMin => m_x;
        public float yMin => m_y;
        public float xMax => m_x + m_width;
        public float yMax => m_y + m_height;

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        public override string ToString() => FormattableString.Invariant($"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})");
    }

    public struct RectInt
    {
        int m_x, m_y, m_width, m_height;

        public RectInt(int x, int y, int width, int height) { m_x = x; m_y = y; m_width = width; m_height = height; }
        public RectInt(Vector2Int position, Vector2Int size) : this(position.x, position.y, size.x, size.y) { }

        /// <summary>
        /// Internal and read-only in this stub, while Unity's RectInt exposes xMin, yMin, xMax and
        /// yMax publicly with setters.
        /// </summary>
        internal int xMin => Math.Min(m_x, m_x + m_width);
        internal int yMin => Math.Min(m_y, m_y + m_height);
        internal int xMax => Math.Max(m_x, m_x + m_width);
        internal int yMax => Math.Max(m_y, m_y + m_height);
        public Vector2Int position => new Vector2Int(m_x, m_y);
        public Vector2Int size => new Vector2Int(m_width, m_height);
        public Vector2Int min => new Vector2Int(xMin, yMin);
        public Vector2Int max => new Vector2Int(xMax, yMax);
        public Vector2 center => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);

        public bool Contains(Vector2Int position) =>
            position.x >= xMin && position.y >= yMin && position.x < xMax && position.y < yMax;

        // Every cell of the rectangle, x first, then y.
        public PositionEnumerator allPositionsWithin => new PositionEnumerator(min, max);

        public struct PositionEnumerator : IEnumerator<Vector2Int>
        {
            readonly Vector2Int min, max;
            Vector2Int current;

            internal PositionEnumerator(Vector2Int min, Vector2Int max)
            {
                this.min = min;
                this.max = max;
                current = new Vector2Int(min.x - 1, min.y);
            }

            public PositionEnumerator GetEnumerator() => this;
            public Vector2Int Current => current;
            object IEnumerator.Current => current;

            public bool MoveNext()
            {
                if (current.y >= max.y) return false;
                current.x++;
                if (current.x >= max.x)
                {
                    current.x = min.x;
                    current.y++;
                }
                return current.x < max.x && current.y < max.y;
            }

            public void Reset() => current = new Vector2Int(min.x - 1, min.y);
            void IDisposable.Dispose() { }
        }
    }

    [System.Serializable]
    public class RectOffset
    {
        public int top { get; set; }
    }
}
