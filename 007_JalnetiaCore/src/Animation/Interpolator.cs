/*
 * Evaluates keyframe tracks at a given time: scalar and vector linear interpolation, quaternion
 * slerp, and scalar and vector TCB (tension, continuity, bias) Hermite splines. Each public method
 * reads the SortedList values in key order. A time before the first key gives the first value and
 * a time after the last key gives the last value; otherwise the method finds the pair of keys
 * around the time. The linear and rotation paths share GetIndex for that search. The TCB paths
 * scan for the first key later than the time, build tangents from up to four neighbouring keys and
 * blend them with the H0–H3 Hermite basis functions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Core.Animation
{
    public class Interpolator
    {
        /// <summary>
        /// Blocks instantiation, since every member of the class is static.
        /// </summary>
        private Interpolator()
        {
        }

        /// <summary>
        /// Calculates the value at the given time based on a linear interpolation between two keyframes.
        /// </summary>
        /// <param name="kf">The keyframes.</param>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        public static Double LinearInterpolation(SortedList<double, DoubleKeyframe> kf, double time)
        {
            // Values and Keys are views of the same sorted list, so kfValues[i] belongs to
            // kf.Keys[i].
            IList<DoubleKeyframe> kfValues = kf.Values;

            //if only one keyframe return the value of that keyframe
            if (kfValues.Count < 2)
                return kfValues[0].Value;

            // GetIndex returns -1 before the first key, Count - 1 after the last key and -2 when
            // no interval matches; otherwise it returns the index of the key that starts the
            // surrounding pair.
            int index = GetIndex(kf.Keys, time);

            if(index == -1)
                return kfValues[0].Value;

            // Count - 1 only means the time is past the last key. A time equal to the last key
            // gives Count - 2 and interpolates with a coefficient of 1, which yields the same
            // value.
            if (index == kfValues.Count - 1)
                return kfValues[kfValues.Count-1].Value;

            if (index == -2)
                return 0;

            // The index comes from the list keys, but the fraction uses each keyframe's Time
            // field, so the two must agree for timeCoeff to stay in 0..1. Example: keys at 0
            // (value 10) and 2 (value 20), time 0.5 gives timeCoeff 0.25 and value 10*0.75 +
            // 20*0.25 = 12.5.
            double timeCoeff = (time - kfValues[index].Time) / (kfValues[index + 1].Time - kfValues[index].Time);
            Double value = kfValues[index].Value * (1.0 - timeCoeff) + kfValues[index + 1].Value * timeCoeff;

            return value;
        }

        /// <summary>
        /// Follows the same control flow as the scalar version and blends X, Y and Z independently
        /// with one shared coefficient; the -2 case yields a zero vector.
        /// </summary>
        public static Jalnetia.Math.Vector3 LinearInterpolation(SortedList<double, VectorKeyframe> kf, double time)
        {
            IList<VectorKeyframe> kfValues = kf.Values;
            if (kfValues.Count < 2)
                return kfValues[0].Value;

            int index = GetIndex(kf.Keys, time);

            if (index == -1)
                return kfValues[0].Value;

            if (index == kfValues.Count - 1)
                return kfValues[kfValues.Count - 1].Value;
            if (index == -2)
                return new Jalnetia.Math.Vector3(0, 0, 0);

            double timeCoeff = (time - kfValues[index].Time) / (kfValues[index + 1].Time - kfValues[index].Time);
            double newX = kfValues[index].Value.X * (1.0 - timeCoeff) + kfValues[index + 1].Value.X * timeCoeff;
            double newY = kfValues[index].Value.Y * (1.0 - timeCoeff) + kfValues[index + 1].Value.Y * timeCoeff;
            double newZ = kfValues[index].Value.Z * (1.0 - timeCoeff) + kfValues[index + 1].Value.Z * timeCoeff;
            Jalnetia.Math.Vector3 value = new Jalnetia.Math.Vector3(newX, newY, newZ);

            return value;
        }

        /// <summary>
        /// Gets the keyframe index given the list of keyframe times and the time.
        /// </summary>
        /// <param name="kfTimes">The keyframe times.</param>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        private static int GetIndex(IList<double> kfTimes, double time)
        {
            // Range checks run before the scan so that times outside the keys never reach the
            // interval loop.
            if (time < kfTimes[0])
            {
                return -1;
            }
            if (time > kfTimes[kfTimes.Count - 1])
            {
                return kfTimes.Count - 1;
            }
            // Intervals are closed at both ends, so a time equal to a shared key matches the
            // earlier interval first. For keys 0, 1 and 2, time 1 gives index 0 with a coefficient
            // of 1.
            for (int i = 0; i < kfTimes.Count-1; ++i)
            {
                if (time >= kfTimes[i] && time <= kfTimes[i + 1])
                    return i;
            }
            // Reached when none of the comparisons above holds, for example when time is NaN.
            System.Console.WriteLine("No index found, time incorrect");
            return -2;
        }

        /// <summary>
        /// Calculates a value based on the Tension Continuity and Bias method of interpolation.
        /// </summary>
        /// <param name="kf">The keyframes to calculate between.</param>
        /// <param name="t">The time to calculate the value at.</param>
        /// <returns></returns>
        public static double TcbInterpolation(SortedList<double, DoubleKeyframe> kf, double t)
        {
            //Hermite interpolation definition
            //P = (2t^3 - 3t^2 + 1)P0 + (-2t^3 + 3t^2)P1 + (t^3 - 2t^2 + t)v0 + (t^3-t^2)v1

            int kfCount = kf.Count;
            // With no keyframes the method returns 0 before any indexing.
            int last = kfCount - 1;

            //list of keyframes
            IList<DoubleKeyframe> kfValues = kf.Values;

            if (kfValues.Count == 0)
            {
                return 0;
            }

            if (t < kfValues[0].Time)
            {
                //before first key
                return kfValues[0].Value;
            }
            if (t > kfValues[last].Time)
            {
                //after last key
                return kfValues[last].Value;
            }

            DoubleKeyframe curKey, prevKey, pprevKey, nnkey;

            // The scan stops at the first key later than t, which becomes curKey, with prevKey
            // just before it. Because t is at least the first key's time, i is at least 1 whenever
            // this branch runs. A t equal to the last key's time finds no later key and falls
            // through to the end of the method.
            for (int i = 0; i < kfCount; ++i)
            {
                curKey = kfValues[i];

                if (t < kfValues[i].Time)
                {
                    if (i == 0)
                        prevKey = kfValues[0];
                    else
                        prevKey = kfValues[i - 1];

                    // On the first segment pprevKey is clamped to key 0 (the same key as prevKey),
                    // and on the last segment nnkey is curKey itself, so the outer time deltas
                    // become 0.
                    if (i == 0)
                        pprevKey = kfValues[0];
                    else if (i == 1)
                        pprevKey = kfValues[0];
                    else
                        pprevKey = kfValues[i - 2];

                    if (i == last)
                        nnkey = kfValues[i];
                    else
                        nnkey = kfValues[i + 1];

                    //how far between frames
                    double alpha = (t - prevKey.Time) / (curKey.Time - prevKey.Time);

                    // The negated comparisons also reject a NaN alpha, which both ordinary range
                    // tests would let through.
                    if (!(alpha <= 1) || !(alpha >= 0))
                    {
                        Console.WriteLine("Time coeff is invalid: " + alpha);
                        return kfValues[0].Value;
                    }

                    //calculate the derivatives at the keys
                    double tension = 1.0 - prevKey.Tension;
                    double cont = 1.0 - prevKey.Continuity;
                    double cont1 = 1.0 + prevKey.Continuity;
                    double bias = 1.0 - prevKey.Bias;
                    double bias1 = 1.0 + prevKey.Bias;

                    //Catmul-Rom
                    double vout = 0.5 * (tension * cont * bias * (curKey.Value - prevKey.Value) + tension * cont1 * bias1 * (prevKey.Value - pprevKey.Value));


                    // The tangent at curKey uses curKey's parameters, with the continuity factors
                    // swapped relative to prevKey's tangent.
                    tension = 1.0 - curKey.Tension;
                    cont = 1.0 - curKey.Continuity;
                    cont1 = 1.0 + curKey.Continuity;
                    bias = 1.0 - curKey.Bias;
                    bias1 = 1.0 + curKey.Bias;

                    double vin = 0.5 * (tension * cont1 * bias * (nnkey.Value - curKey.Value) + tension * cont * bias1 * (curKey.Value - prevKey.Value));

                    //adjust for spacing
                    double DeltaPkm1 = prevKey.Time - pprevKey.Time;
                    double DeltaPk = curKey.Time - prevKey.Time;
                    double DeltaPkp1 = nnkey.Time - curKey.Time;

                    // These factors scale the tangents for uneven key spacing. Equal spacing gives
                    // 1; on the first segment DeltaPkm1 is 0, so the factor is 2*DeltaPk/DeltaPk =
                    // 2.
                    vout = vout * (2.0 * DeltaPk / (DeltaPkm1 + DeltaPk));
                    vin = vin * (2.0 * DeltaPk / (DeltaPk + DeltaPkp1));

                    double val = 0;

                    // At alpha 0 the result is prevKey.Value, and at alpha 1 it is curKey.Value.
                    // At alpha 0.5 the weights are 0.5, 0.5, 0.125 and -0.125.
                    val = H0(alpha) * prevKey.Value;
                    val += H1(alpha) * curKey.Value;
                    val += H2(alpha) * vout;
                    val += H3(alpha) * vin;

                    return val;
                }
            }
            Console.WriteLine("Time: " + t);
            Console.WriteLine("Time is greater than any keyframe");
            return kfValues[last].Value;
        }
        /// <summary>
        /// H0 to H3 form the cubic Hermite basis. H0 + H1 equals 1 for every t, and H2 and H3 are 0
        /// at both t = 0 and t = 1, so the tangents shape only the inside of a segment.
        /// </summary>
        private static double H0(double t)
        {
            return (2.0 * System.Math.Pow(t, 3) - 3.0 * System.Math.Pow(t, 2) + 1);
        }
        private static double H1(double t)
        {
            return (-2.0 * System.Math.Pow(t, 3) + 3.0 * System.Math.Pow(t, 2));
        }
        private static double H2(double t)
        {
            return (System.Math.Pow(t, 3) - 2.0 * System.Math.Pow(t, 2) + t);

        }
        private static double H3(double t)
        {
            return (System.Math.Pow(t, 3) - System.Math.Pow(t, 2));

        }

        /// <summary>
        /// Calculates the quaternion rotation at the given time based on the given keyframes.
        /// </summary>
        /// <param name="kfList">The keyframe list.</param>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        public static Jalnetia.Math.Quaternion RotationInterpolation(SortedList<double, QuaternionKeyframe> kfList, double time)
        {
            // With no keys the method returns an all-zero quaternion, and with one key it returns
            // that key's value.
            IList<QuaternionKeyframe> kfValues = kfList.Values;
            if (kfValues.Count == 0)
            {
                Console.WriteLine("NO keyframes");
                return new Jalnetia.Math.Quaternion(0, 0, 0, 0);
            }
            if (kfValues.Count < 2)
            {
                Console.WriteLine("Only one keyframe");
                return kfValues[0].Value;
            }

            int index = GetIndex(kfList.Keys, time);
            if (index == -1)
                return kfValues[0].Value;

            if (index == kfValues.Count - 1)
                return kfValues[kfValues.Count - 1].Value;

            int loop = 0;

            // An unmatched index returns the last key here, whereas the scalar linear path returns
            // 0.
            if (index == -2)
                return kfValues[kfValues.Count - 1].Value;

            double timeCoeff = (time - kfValues[index].Time) / (kfValues[index + 1].Time - kfValues[index].Time);

            // Both endpoints are normalized before the slerp, and loop is passed as 0; the result
            // is wrapped in a new Quaternion.
            Jalnetia.Math.Quaternion value = new Jalnetia.Math.Quaternion(Jalnetia.Math.Quaternion.Slerp(kfValues[index].Value.Normalize(), kfValues[index + 1].Value.Normalize(), timeCoeff, loop));

            return value;
        }

        /// <summary>
        /// Uses the same key scan and clamping as the scalar TCB version, but builds vector
        /// tangents through GetTanCurKey and GetTanNextKey and applies the Hermite blend to each
        /// component.
        /// </summary>
        public static Jalnetia.Math.Vector3 TcbInterpolation(SortedList<double, VectorKeyframe> kf, double t)
        {
            if (kf.Count == 0)           
                return new Jalnetia.Math.Vector3(0, 0, 0);
            
            
            //Hermite interpolation definition
            //P = (2t^3 - 3t^2 + 1)P0 + (-2t^3 + 3t^2)P1 + (t^3 - 2t^2 + t)v0 + (t^3-t^2)v1

            int kfCount = kf.Count;
            int last = kfCount - 1;
            //list of keyframes
            IList<VectorKeyframe> kfValues = kf.Values;
            Jalnetia.Math.Vector3 first = kfValues[0].Value;
            Jalnetia.Math.Vector3 lastVal = kfValues[last].Value;

            if (t < kfValues[0].Time)
            {
                //before first key
                return new Jalnetia.Math.Vector3(first);
            }
            if (t > kfValues[last].Time)
            {
                //after last key
                return new Jalnetia.Math.Vector3(lastVal);
            }

            VectorKeyframe curKey, prevKey, pprevKey, nnkey;

            for (int i = 0; i < kfCount; ++i)
            {
                curKey = kfValues[i];//next key
                if (t < kfValues[i].Time)
                {
                    if (i == 0)
                        prevKey = kfValues[0];
                    else
                        prevKey = kfValues[i - 1];

                    if (i == 0)
                        pprevKey = kfValues[0];
                    else if (i == 1)
                        pprevKey = kfValues[0];
                    else
                        pprevKey = kfValues[i - 2];

                    if (i == last)
                        nnkey = kfValues[i];
                    else
                        nnkey = kfValues[i + 1];
                    //how far between frames
                    double alpha = (t - prevKey.Time) / (curKey.Time - prevKey.Time);

                    if (!(alpha <= 1) || !(alpha >= 0))
                    {
                        Console.WriteLine("Time coeff is invalid: " + alpha);
                        return first;
                    }

                    // prevTan is the tangent at prevKey and curTan is the tangent at curKey; each
                    // helper computes the tangent at its middle argument.
                    Jalnetia.Math.Vector3 prevTan = GetTanCurKey(pprevKey, prevKey, curKey);
                    Jalnetia.Math.Vector3 curTan = GetTanNextKey(prevKey, curKey, nnkey);

                    double DeltaPkm1 = prevKey.Time - pprevKey.Time;
                    double DeltaPk = curKey.Time - prevKey.Time;
                    double DeltaPkp1 = nnkey.Time - curKey.Time;
                    // Each component gets the same spacing factors as the scalar version: the
                    // left-hand spacing for the prevKey tangent and the right-hand spacing for the
                    // curKey tangent.
                    double vinx = prevTan.X * (2.0 * DeltaPk / (DeltaPkm1 + DeltaPk));
                    double viny = prevTan.Y * (2.0 * DeltaPk / (DeltaPkm1 + DeltaPk));
                    double vinz = prevTan.Z * (2.0 * DeltaPk / (DeltaPkm1 + DeltaPk));

                    double voutx = curTan.X * (2.0 * DeltaPk / (DeltaPk + DeltaPkp1));
                    double vouty = curTan.Y * (2.0 * DeltaPk / (DeltaPk + DeltaPkp1));
                    double voutz = curTan.Z * (2.0 * DeltaPk / (DeltaPk + DeltaPkp1));

                    double xVal = 0;
                    xVal = H0(alpha) * prevKey.Value.X;
                    xVal += H1(alpha) * curKey.Value.X;
                    xVal += H2(alpha) * vinx;
                    xVal += H3(alpha) * voutx;

                    double yVal = 0;
                    yVal = H0(alpha) * prevKey.Value.Y;
                    yVal += H1(alpha) * curKey.Value.Y;
                    yVal += H2(alpha) * viny;
                    yVal += H3(alpha) * vouty;

                    double zVal = 0;
                    zVal = H0(alpha) * prevKey.Value.Z;
                    zVal += H1(alpha) * curKey.Value.Z;
                    zVal += H2(alpha) * vinz;
                    zVal += H3(alpha) * voutz;

                    Jalnetia.Math.Vector3 val = new Jalnetia.Math.Vector3(xVal, yVal, zVal);

                    return val;
                }
            }
            // Reached when t equals the last key's time, because the scan looks only for strictly
            // later keys.
            return lastVal;
        }
        /// <summary>
        /// Computes the tangent at CurKey from its neighbours using CurKey's tension, continuity
        /// and bias. With all three at 0 each component is (Next - Prev)/2; for X values 0, 10 and
        /// 30 that gives 15.
        /// </summary>
        private static Jalnetia.Math.Vector3 GetTanCurKey(VectorKeyframe PrevKey, VectorKeyframe CurKey, VectorKeyframe NextKey)
        {
            //calculate the incoming tangent at cur key
            double tension = 1.0 - CurKey.Tension;
            double cont = 1.0 - CurKey.Continuity;
            double cont1 = 1.0 + CurKey.Continuity;
            double bias = 1.0 - CurKey.Bias;
            double bias1 = 1.0 + CurKey.Bias;

            double tx = 0.5 * (tension * cont * bias * (NextKey.Value.X - CurKey.Value.X) + tension * cont1 * bias1 * (CurKey.Value.X - PrevKey.Value.X));
            double ty = 0.5 * (tension * cont * bias * (NextKey.Value.Y - CurKey.Value.Y) + tension * cont1 * bias1 * (CurKey.Value.Y - PrevKey.Value.Y));
            double tz = 0.5 * (tension * cont * bias * (NextKey.Value.Z - CurKey.Value.Z) + tension * cont1 * bias1 * (CurKey.Value.Z - PrevKey.Value.Z));

            return new Jalnetia.Math.Vector3(tx, ty, tz);
        }
        /// <summary>
        /// Computes the tangent at NextKey with the continuity factors swapped: (1 + C) weights the
        /// forward difference and (1 - C) weights the backward difference, matching the scalar
        /// method's curKey tangent.
        /// </summary>
        private static Jalnetia.Math.Vector3 GetTanNextKey(VectorKeyframe CurKey, VectorKeyframe NextKey, VectorKeyframe NextNextKey)
        {
            //calculate the incoming tangent at next key
            double tension = 1.0 - NextKey.Tension;
            double cont = 1.0 - NextKey.Continuity;
            double cont1 = 1.0 + NextKey.Continuity;
            double bias = 1.0 - NextKey.Bias;
            double bias1 = 1.0 + NextKey.Bias;

            double tx = 0.5 * (tension * cont1 * bias * (NextNextKey.Value.X - NextKey.Value.X)
                + tension * cont * bias1 * (NextKey.Value.X - CurKey.Value.X));
            double ty = 0.5 * (tension * cont1 * bias * (NextNextKey.Value.Y - NextKey.Value.Y) + tension * cont * bias1 * (NextKey.Value.Y - CurKey.Value.Y));
            double tz = 0.5 * (tension * cont1 * bias * (NextNextKey.Value.Z - NextKey.Value.Z) + tension * cont * bias1 * (NextKey.Value.Z - CurKey.Value.Z));

            return new Jalnetia.Math.Vector3(tx, ty, tz);
        }

    }
}
