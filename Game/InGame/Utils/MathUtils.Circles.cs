using System;
using UnityEngine;

namespace InGame.Utils {

    public static partial class MathUtils
    {
        /// <summary>
        /// Where two circles cross: returns 0 (apart, one inside the other, or the same circle), 1
        /// (touching, both points equal) or 2. Example: centres (0,0) and (2,0), radii 2 and 2 give
        /// (1, -1.732) and (1, 1.732).
        /// </summary>
        public static int FindCircleCircleIntersections(float cx0, float cy0, float radius0, float cx1, float cy1, float radius1, out Vector2 intersection1, out Vector2 intersection2) {
            float dx = cx0 - cx1;
            float dy = cy0 - cy1;
            double dist = Math.Sqrt(dx * dx + dy * dy);

            if (dist > radius0 + radius1 || dist < Math.Abs(radius0 - radius1) || (dist == 0 && radius0 == radius1)) {
                intersection1 = new Vector2(float.NaN, float.NaN);
                intersection2 = new Vector2(float.NaN, float.NaN);
                return 0;
            }

            // a: distance from the first centre to the chord; h: half the chord.
            double a = (radius0 * radius0 - radius1 * radius1 + dist * dist) / (2 * dist);
            double h = Math.Sqrt(Math.Max(0, radius0 * radius0 - a * a));

            double cx2 = cx0 + a * (cx1 - cx0) / dist;
            double cy2 = cy0 + a * (cy1 - cy0) / dist;

            intersection1 = new Vector2((float)(cx2 + h * (cy1 - cy0) / dist), (float)(cy2 - h * (cx1 - cx0) / dist));
            intersection2 = new Vector2((float)(cx2 - h * (cy1 - cy0) / dist), (float)(cy2 + h * (cx1 - cx0) / dist));

            return dist == radius0 + radius1 ? 1 : 2;
        }
    }
}
