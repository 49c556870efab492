/*
 * Provides a static front for the Skillz SDK. Each call reaches SkillzCrossPlatform only when
 * AppModel.SkillzEnabled is set, and otherwise does nothing, returns false or returns an empty
 * rule set. GetPlayer calls the SDK regardless of that flag. The nested Random class draws
 * non-seeded values from the Skillz random source during Skillz play and from UnityEngine.Random
 * otherwise. Its seeded methods always use UnityEngine.Random's shared state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SkillzSDK;

public class MultiplayerModel {
    public static void Launch() {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.LaunchSkillz(TetherSkillzDelegateCommon.instance);
        }
    }

    public static bool IsMatchInProgress() {
        return AppModel.SkillzEnabled && SkillzCrossPlatform.IsMatchInProgress();
    }

    public static Dictionary<string, string> GetMatchRules() {
        Dictionary<string, string> rules = new Dictionary<string, string>();
        if (AppModel.SkillzEnabled) {
            // Rule values are turned into strings with ToString, and a null Hashtable leaves the
            // dictionary empty.
            Hashtable dict = SkillzCrossPlatform.GetMatchRules();
            if (dict != null) {
                foreach(string key in dict.Keys)
                    rules[key] = dict[key].ToString();
            }
        }
        return rules;
    }

    public static void AbortMatch() {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.AbortMatch();
        }
    }

    public static void UpdatePlayersCurrentScore(int score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.UpdatePlayersCurrentScore(score);
        }
    }

    public static void UpdatePlayersCurrentScore(float score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.UpdatePlayersCurrentScore(score);
        }
    }

    public static void ReportScore(int score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.ReportFinalScore(score);
        }
    }

    public static void ReportScore(float score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.ReportFinalScore(score);
        }
    }

    public static Player GetPlayer() {
        return SkillzCrossPlatform.GetPlayer();
    }

    public static class Random {
        #region non-seeded

        public static bool Bool() {
            return Value() >= 0.5f;
        }

        public static int ValueInt() {
            if (AppModel.SkillzEnabled) {
                // Without Skillz, UnityEngine.Random.Range with int bounds excludes the upper
                // bound, giving 0 to Int32.MaxValue - 1.
                return (int)(Value() * Int32.MaxValue);
            }
            return UnityEngine.Random.Range(0, Int32.MaxValue);
        }

        public static float Value() {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Value();
            }
            return UnityEngine.Random.value;
        }

        public static Vector3 InsideUnitSphere() {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.InsideUnitSphere();
            }

            // Draws a radius, a polar angle in [0, π] and an azimuth in [0, 2π], then converts
            // these spherical coordinates to x, y and z.
            float radius = Value();
            float theta = Value() * Mathf.PI;
            float phi = Value() * Mathf.PI * 2;
            float x = radius * Mathf.Cos(phi) * Mathf.Sin(theta);
            float y = radius * Mathf.Sin(phi) * Mathf.Sin(theta);
            float z = radius * Mathf.Cos(theta);
            return new Vector3(x, y, z);
        }

        public static Vector2 InsideUnitCircle() {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.InsideUnitCircle();
            }

            // Taking the square root of a uniform value spreads points evenly by area across the
            // disc. For example, a Value of 0.25 gives radius 0.5.
            float radius = Mathf.Sqrt(Value());
            float theta = Value() * 2 * Mathf.PI;

            Vector2 result;
            result.x = radius * Mathf.Cos(theta);
            result.y = radius * Mathf.Sin(theta);
            return result;
        }

        public static Vector3 OnUnitSphere() {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.OnUnitSphere();
            }

            Vector3 result = new Vector3();                 
            float vsqr;
            // Redraws x and y in [-1, 1] until they fall inside the unit disc. With s = x² + y²,
            // scaling both by 2√(1 − s) and setting z = 2s − 1 gives 4s(1 − s) + (2s − 1)² = 1, a
            // point of length 1.
            do {
                result.x = 2.0f * (float)Value() - 1.0f;
                result.y = 2.0f * (float)Value() - 1.0f;
                vsqr = Mathf.Pow(result.x, 2) + Mathf.Pow(result.y, 2);
            } while (vsqr > 1.0f);
            float num = 2.0f * Mathf.Sqrt(1.0f - vsqr);
            result.x *= num;
            result.y *= num;
            result.z = 2.0f * vsqr - 1.0f;
            return result;
        }

        public static Quaternion RotationUniform() {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.RotationUniform();
            }
            float u = Value();
            float v = Value();
            float w = Value();
            // The two pairs carry squared weights 1 − u and u, so the squared components sum to 1
            // and the result is a unit quaternion.
            float qx = Mathf.Sqrt(1 - u) * Mathf.Sin(2 * Mathf.PI * v);
            float qy = Mathf.Sqrt(1 - u) * Mathf.Cos(2 * Mathf.PI * v);
            float qz = Mathf.Sqrt(u) * Mathf.Sin(2 * Mathf.PI * w);
            float qw = Mathf.Sqrt(u) * Mathf.Cos(2 * Mathf.PI * w);
            return new Quaternion(qx, qy, qz, qw);
        }

        public static Quaternion Rotation() {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Rotation();
            }

            return RotationUniform();
        }

        public static float Range(float min, float max) {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Range(min, max);
            }
            float randValue = Value();
            return min + randValue*(max-min);
        }

        public static int Range(int min, int max) {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Range(min, max);
            }
            float randValue = Value();
            // The product is truncated toward zero, so max is excluded when Value is below 1. For
            // example, Range(0, 10) with Value 0.97 returns 9.
            return min + (int)(randValue*(max-min));
        }

        #endregion non-seeded


        #region seeded

        /// <summary>
        /// This seeds UnityEngine.Random's global state, which the non-Skillz non-seeded path also
        /// draws from, so unseeded calls made in between change the seeded sequence.
        /// </summary>
        public static void SetSeed(int seed) {
            UnityEngine.Random.InitState(seed);
        }

        public static bool SeededBool() {
            return SeededValue() >= 0.5f;
        }

        public static int SeededValueInt() {
            return UnityEngine.Random.Range(0, Int32.MaxValue);
        }

        public static float SeededValue() {
            return UnityEngine.Random.value;
        }

        public static float SeededRange(float min, float max) {
            float randValue = SeededValue();
            return min + randValue*(max-min);
        }

        public static int SeededRange(int min, int max) {
            float randValue = SeededValue();
            return min + (int)(randValue*(max-min));
        }

        #endregion seeded
    }
}
