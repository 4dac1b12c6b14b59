/*
 * Holds small math helpers: a float point pair, a 2D line intersection, component-wise vector
 * comparisons, a Vector3-to-Vector2 projection and a velocity damping step.
 */
using UnityEngine;

namespace InGame.Utils {

    public class PointF {
        public float x, y;

        public PointF(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public static partial class MathUtils
    {
        public static float Sqr(float a) {
            return a * a;
        }

        /// <summary>
        /// Writes each line as A x + B y = C and solves the pair by Cramer's rule, so the lines are
        /// infinite rather than segments. For example, (0,0)-(2,2) and (0,2)-(2,0) meet at (1,1). A
        /// determinant of exactly zero means parallel or coincident lines, and then ps1 is
        /// returned.
        /// </summary>
        public static Vector2 LineIntersectionPoint(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2, out bool parallel) {
            // Get A,B,C of first line - points : ps1 to pe1
            float A1 = pe1.y - ps1.y;
            float B1 = ps1.x - pe1.x;
            float C1 = A1 * ps1.x + B1 * ps1.y;

            // Get A,B,C of second line - points : ps2 to pe2
            float A2 = pe2.y - ps2.y;
            float B2 = ps2.x - pe2.x;
            float C2 = A2 * ps2.x + B2 * ps2.y;

            // Get delta and check if the lines are parallel
            float delta = A1 * B2 - A2 * B1;
            parallel = delta == 0;

            return !parallel ? new Vector2((B2 * C1 - B1 * C2) / delta, (A1 * C2 - A2 * C1) / delta) : ps1;
        }

        public static bool AllLower(this Vector2 a, Vector2 b) {
            return a.x < b.x && a.y < b.y;
        }

        public static bool AllGreater(this Vector2 a, Vector2 b) {
            return a.x > b.x && a.y > b.y;
        }

        public static bool AllLowerOrEqual(this Vector2 a, Vector2 b) {
            return a.x <= b.x && a.y <= b.y;
        }

        public static bool AllGreaterOrEqual(this Vector2 a, Vector2 b) {
            return a.x >= b.x && a.y >= b.y;
        }

        /// <summary>
        /// The Vector3 overloads compare only x and y; z takes no part.
        /// </summary>
        public static bool AllLower(this Vector3 a, Vector3 b) {
            return a.x < b.x && a.y < b.y;
        }

        public static bool AllGreater(this Vector3 a, Vector3 b) {
            return a.x > b.x && a.y > b.y;
        }

        public static bool AllLowerOrEqual(this Vector3 a, Vector3 b) {
            return a.x <= b.x && a.y <= b.y;
        }

        public static bool AllGreaterOrEqual(this Vector3 a, Vector3 b) {
            return a.x >= b.x && a.y >= b.y;
        }

        /// <summary>
        /// Keeps x and z and drops y.
        /// </summary>
        public static Vector2 XZ(this Vector3 v) {
            return new Vector2(v.x, v.z);
        }

        /// <summary> Modifies the velocity given towards 0 by the friction amount given * the time </summary>
        public static float SpringDampen(ref float velocity, float strength, float deltaTime) {
            // Steps longer than one second are treated as one second.
            if (deltaTime > 1f) {
                deltaTime = 1f;
            }

            // Works in one-millisecond steps, scaling velocity by (1 - strength/1000) per step.
            // The return is 0.06 times the integral of the decaying velocity over those steps; at
            // strength 0 that integral is velocity times the step count. For example, strength 100
            // and deltaTime 0.01 give 10 steps and a factor of 0.9^10 ≈ 0.349, and the return is
            // about 0.371 times the old velocity.
            float delta_ = 1f - strength * 0.001f;
            int timesPow_ = Mathf.RoundToInt(deltaTime * 1000);
            float delta_t = Mathf.Pow(delta_, timesPow_);
            float delta__ = velocity * (delta_ == 1f ? timesPow_ : (delta_t - 1) / Mathf.Log(delta_));
            velocity = velocity * delta_t;
            return delta__ * 0.06f;
        }
    }
}
