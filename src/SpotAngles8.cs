/*
 * Bundles eight floats into one struct, copied whole on each assignment.
 */
using GTA;
using GTA.Native;
using GTA.Math;

namespace WaterParkAudioSphere666
{
    public struct SpotAngles8
    {
        /// <summary>
        /// Unset fields default to zero.
        /// </summary>
        public float T0, T1, T2, T3, T4, T5, T6, T7;
    }
}
