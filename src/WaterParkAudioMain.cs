/*
 * Runs a game script that does three things around one fixed map area: it places a list of street
 * and wall light props, plays a looping embedded sound whose volume depends on the player's
 * distance, and draws swinging coloured spotlights at night. The constructor fills the light list,
 * the ground points and one random set of eight tilt angles per ground point, then sets up audio
 * and subscribes to the Tick and Aborted events. Each tick first spawns up to five more props,
 * once an initial 90-tick wait has passed. It then updates the audio volume and play state, and
 * from 19:00 to 5:59 in game time redraws every nearby spotlight. Animation state is one timer
 * that adds up frame times and drives both the brightness pulse and the sideways swing. Audio
 * objects live in _audioZone and are released by OnScriptAbortCleanup, which runs on abort or when
 * audio setup throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GTA;
using GTA.Math;
using GTA.Native;
using NAudio.Wave;

namespace WaterParkAudioSphere666
{
    /// <summary>
    /// The script object: its constructor fills in the data, and the two event handlers it attaches
    /// do all further work.
    /// </summary>
    public class WaterParkAudioMain : Script
    {
        /// <summary>
        /// Becomes true once every entry in _mapLights has been passed to SpawnSingleLight. After
        /// that, the tick skips the spawning block.
        /// </summary>
        private bool _spawnDone = false;
        /// <summary>
        /// Counts ticks until spawning starts at 90. It only advances while spawning is unfinished.
        /// </summary>
        private int _tickCounter = 0;
        /// <summary>
        /// Index of the next entry in _mapLights to spawn. It moves forward even when a spawn gives
        /// up, so each light is attempted once.
        /// </summary>
        private int _spawnIndex = 0;
        /// <summary>
        /// Props to place: model name, world position and rotation as a quaternion.
        /// SpawnSingleLight records the created handle on each entry.
        /// </summary>
        private MapLightEntity[] _mapLights;

        /// <summary>
        /// Holds the sphere centre and range plus the audio objects built by InitNAudioAudio. All
        /// audio state is reached through this one object.
        /// </summary>
        private readonly SingleAudioZone _audioZone;
        /// <summary>
        /// Each point gets eight upward spotlights here and eight downward ones SkyHeightOffset
        /// above it. The index matches _spotAngleData.
        /// </summary>
        private readonly Vector3[] _groundPoints;
        /// <summary>
        /// One set of eight tilt angles per ground point, chosen once in the constructor and fixed
        /// for the session.
        /// </summary>
        private SpotAngles8[] _spotAngleData;
        /// <summary>
        /// Used only in the constructor, to pick the tilt angles.
        /// </summary>
        private readonly Random _rand;
        /// <summary>
        /// Seconds of game frame time added up since load. It drives the brightness pulse and the
        /// swing, and it keeps growing during the day too.
        /// </summary>
        private float _globalAnimTimer = 0f;

        /// <summary>
        /// Period of the brightness pulse. The sine completes one full cycle every 7.2 seconds of
        /// the timer.
        /// </summary>
        private const float BreathCycleTotalSec = 7.2f;
        private const float SpotMaxScaleRatio = 1.5f;
        /// <summary>
        /// Angular speed in radians per second of the swing sine. One full swing back and forth
        /// takes 2π / 0.18, about 34.9 seconds.
        /// </summary>
        private const float SwingSpeed = 0.18f;
        /// <summary>
        /// Amplitude of the swing sine in degrees. Added to the base offset, the swing angle runs
        /// from 20 - 60 = -40 to 20 + 60 = 80 degrees.
        /// </summary>
        private const float SwingTotalDeg = 60f;
        /// <summary>
        /// Serves two purposes: the centre of the swing, and the minimum tilt from vertical for
        /// every spot angle.
        /// </summary>
        private const float SwingBaseOffsetDeg = 20f;
        /// <summary>
        /// Length of the sideways swing offset. It is divided by 100 before being added to the
        /// direction, giving a shift of magnitude 0.28.
        /// </summary>
        private const float SideOffsetMag = 28f;
        /// <summary>
        /// Height in metres above each ground point where its downward-facing spotlights are drawn.
        /// </summary>
        private const float SkyHeightOffset = 300f;
        private const int SpotCountPerPoint = 8;
        /// <summary>
        /// A ground or sky spotlight is drawn only when the player is within this many metres of
        /// it.
        /// </summary>
        private const float RenderCutDistance = 300f;

        /// <summary>
        /// Fills every data array before subscribing to events, so the first tick already finds
        /// them complete.
        /// </summary>
        public WaterParkAudioMain()
        {
            // The sphere is centred on a fixed point with a 200 m range, and playback starts
            // paused. Audio objects are added afterwards by InitNAudioAudio.
            _audioZone = new SingleAudioZone
            {
                SphereCenter = new Vector3(-2829.59f, -330.97f, 38.99f),
                SphereRange = 200f,
                AudioIsPlaying = false
            };
            _rand = new Random();

            // Fixed prop placements, spawned five per tick by the tick handler. Rotations are
            // quaternions, converted to Euler degrees at spawn time.
            _mapLights = new MapLightEntity[]
            {
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2764.127f, -208.2752f, 37.750275f), Rotation = new Quaternion(0f, 0f, 0f, 1f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2800.8008f, -191.64076f, 37.987625f), Rotation = new Quaternion(0f, 0f, -0.4617486f, 0.8870108f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2822.0942f, -222.05096f, 37.987625f), Rotation = new Quaternion(0f, 0f, -0.4617486f, 0.8870108f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2841.6697f, -250.00764f, 37.987625f), Rotation = new Quaternion(0f, 0f, -0.4617486f, 0.8870108f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2863.5554f, -281.26382f, 37.987625f), Rotation = new Quaternion(0f, 0f, -0.4617486f, 0.8870108f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2889.9944f, -321.8015f, 44.90937f), Rotation = new Quaternion(0f, 0f, -0.4617486f, 0.8870108f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2912.9878f, -346.80682f, 37.987625f), Rotation = new Quaternion(0f, 0f, -0.4617486f, 0.8870108f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2924.9788f, -367.4604f, 37.98755f), Rotation = new Quaternion(0f, 0f, -0.7071068f, 0.7071068f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2915.463f, -388.94745f, 37.98755f), Rotation = new Quaternion(0f, 0f, -0.8433914f, 0.53729963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2898.9907f, -416.1194f, 37.98757f), Rotation = new Quaternion(0f, 0f, -0.8433914f, 0.53729963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2885.5664f, -443.61264f, 37.98757f), Rotation = new Quaternion(0f, 0f, -0.8433914f, 0.53729963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2849.1138f, -460.8448f, 37.98757f), Rotation = new Quaternion(0f, 0f, 0.9961947f, -0.08715573f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2812.0808f, -468.12128f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.9961947f, -0.08715573f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2776.4153f, -476.87405f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.99904823f, 0.04361941f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2740.876f, -466.31158f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.976296f, 0.21643963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2711.09f, -445.38547f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.976296f, 0.21643963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2691.8818f, -429.37543f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.976296f, 0.21643963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2673.0066f, -401.26093f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.976296f, 0.21643963f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2661.9622f, -370.92868f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.8870108f, 0.46174863f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2657.0144f, -336.49188f, 37.98809f), Rotation = new Quaternion(0f, 0f, 0.7660445f, 0.6427877f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2666.5222f, -298.60638f, 37.917168f), Rotation = new Quaternion(0f, 0f, 0.70710677f, 0.7071068f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2665.85f, -256.48755f, 37.917168f), Rotation = new Quaternion(0f, 0f, 0.92387956f, 0.38268352f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2679.9412f, -226.05794f, 37.91725f), Rotation = new Quaternion(0f, 0f, 0.97629607f, -0.2164396f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2704.3235f, -212.12329f, 37.91725f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2719.2986f, -201.6376f, 37.91725f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2754.1206f, -177.01027f, 37.91745f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2734.52f, -182.60188f, 37.91745f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2769.176f, -168.85498f, 37.91745f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2803.01f, -240.47318f, 37.783306f), Rotation = new Quaternion(0f, 0f, 0f, 1f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2837.5154f, -284.64413f, 37.782486f), Rotation = new Quaternion(0f, 0f, 0.7372773f, 0.6755902f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2817.7603f, -258.5371f, 37.782482f), Rotation = new Quaternion(0f, 0f, 0.90630776f, 0.4226183f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2845.2483f, -313.73257f, 37.782555f), Rotation = new Quaternion(0f, 0f, 0.70710677f, 0.7071068f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2841.091f, -352.02258f, 37.782555f), Rotation = new Quaternion(0f, 0f, 0.70710677f, 0.7071068f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2875.9563f, -344.394f, 37.782555f), Rotation = new Quaternion(0f, 0f, 0.70710677f, 0.7071068f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2874.7405f, -372.46616f, 37.782555f), Rotation = new Quaternion(0f, 0f, 0.49999994f, 0.86602545f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2866.949f, -417.4848f, 37.782555f), Rotation = new Quaternion(0f, 0f, 0.49999994f, 0.86602545f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2842.9678f, -392.61423f, 37.78257f), Rotation = new Quaternion(0f, 0f, 0.49999994f, 0.86602545f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2802.7014f, -401.5166f, 37.782566f), Rotation = new Quaternion(0f, 0f, 0.49999994f, 0.86602545f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2785.3909f, -361.28934f, 37.78273f), Rotation = new Quaternion(0f, 0f, 0.9914448f, 0.1305263f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2808.042f, -351.48575f, 37.78279f), Rotation = new Quaternion(0f, 0f, -0.7933532f, -0.6087616f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2822.9463f, -330.12845f, 37.78279f), Rotation = new Quaternion(0f, 0f, -0.99904823f, -0.043619603f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2803.5588f, -438.73444f, 37.782463f), Rotation = new Quaternion(0f, 0f, -0.99904823f, -0.043619603f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2768.7969f, -435.6017f, 37.78238f), Rotation = new Quaternion(0f, 0f, -0.99904823f, -0.043619603f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2746.2146f, -450.4331f, 37.78238f), Rotation = new Quaternion(0f, 0f, -0.99904823f, -0.043619603f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2749.1125f, -422.1815f, 37.781986f), Rotation = new Quaternion(0f, 0f, -0.93969274f, 0.34201995f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2716.8699f, -416.5196f, 37.78199f), Rotation = new Quaternion(0f, 0f, -0.93969274f, 0.34201995f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2699.0354f, -387.89282f, 37.78199f), Rotation = new Quaternion(0f, 0f, -0.9914448f, -0.13052641f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2709.9963f, -348.1823f, 37.78199f), Rotation = new Quaternion(0f, 0f, -0.9914448f, -0.13052641f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2699.8865f, -317.98132f, 37.78199f), Rotation = new Quaternion(0f, 0f, -0.9914448f, -0.13052641f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2696.1216f, -280.4074f, 37.78199f), Rotation = new Quaternion(0f, 0f, 0.64278746f, 0.7660447f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2708.49f, -253.9069f, 37.78199f), Rotation = new Quaternion(0f, 0f, 0.38268325f, 0.9238797f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2732.3628f, -234.43678f, 37.78199f), Rotation = new Quaternion(0f, 0f, 0.38268325f, 0.9238797f) },
                new MapLightEntity { ModelName = "prop_wall_light_15a", Position = new Vector3(-2736.1821f, -202.4492f, 41.256836f), Rotation = new Quaternion(0f, 0f, -0.34202036f, 0.93969256f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2714.5557f, -194.49649f, 41.005795f), Rotation = new Quaternion(0f, 0f, -0.953717f, 0.3007056f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2699.8164f, -205.15825f, 41.005795f), Rotation = new Quaternion(0f, 0f, -0.953717f, 0.3007056f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2732.8918f, -181.40817f, 43.011738f), Rotation = new Quaternion(0f, 0f, -0.953717f, 0.3007056f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2749.184f, -170.5399f, 41.005795f), Rotation = new Quaternion(0f, 0f, -0.953717f, 0.3007056f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2763.9885f, -162.29836f, 41.005795f), Rotation = new Quaternion(0f, 0f, -0.953717f, 0.3007056f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2769.898f, -258.17163f, 46.718857f), Rotation = new Quaternion(-0.06508461f, -0.20642215f, -0.9311101f, 0.2935777f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2722.7578f, -259.995f, 46.718857f), Rotation = new Quaternion(-0.17171314f, 0.13176008f, 0.5943312f, 0.7745479f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2720.6511f, -303.41498f, 46.718857f), Rotation = new Quaternion(-0.10821986f, 0.18744221f, 0.845497f, 0.4881482f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2734.11f, -306.43823f, 46.718857f), Rotation = new Quaternion(-0.13176015f, 0.1717131f, 0.7745476f, 0.59433156f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2740.2114f, -336.52994f, 46.718857f), Rotation = new Quaternion(0.0075961114f, 0.08682413f, 0.9924039f, -0.086823784f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2748.1677f, -340.83722f, 46.718464f), Rotation = new Quaternion(-0.018863978f, 0.08508984f, 0.9725809f, 0.21561629f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2770.2373f, -323.4734f, 46.718464f), Rotation = new Quaternion(0.003801668f, 0.08707283f, 0.9952465f, -0.043453112f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2769.7068f, -279.62692f, 43.93113f), Rotation = new Quaternion(-0.064257994f, 0.05888159f, 0.67301923f, 0.7344719f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2782.657f, -261.43848f, 47.451305f), Rotation = new Quaternion(-0.049990512f, 0.07139383f, 0.8160348f, 0.57139397f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2807.7773f, -303.18555f, 43.62771f), Rotation = new Quaternion(0.26041886f, 0.15035301f, 0.4768587f, -0.825943f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2818.8252f, -302.00357f, 47.18336f), Rotation = new Quaternion(0.5470297f, -0.17247763f, -0.24632356f, -0.78123933f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2788.5754f, -329.93286f, 45.01871f), Rotation = new Quaternion(0.03378264f, 0.1260787f, 0.9576622f, -0.25660458f) },
                new MapLightEntity { ModelName = "prop_wall_light_13a", Position = new Vector3(-2807.3308f, -327.4878f, 45.55368f), Rotation = new Quaternion(0.018863898f, 0.043453485f, 0.99524665f, -0.08508958f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2732.7124f, -251.28253f, 37.35838f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2750.3853f, -238.90791f, 37.35838f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2776.948f, -236.16833f, 37.976025f), Rotation = new Quaternion(0f, 0f, 0.9848078f, -0.17364816f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2811.5955f, -279.99054f, 37.793182f), Rotation = new Quaternion(0f, 0f, 0.95371693f, 0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2798.4966f, -290.26166f, 37.66816f), Rotation = new Quaternion(0f, 0f, 0.8870108f, 0.4617486f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2771.3892f, -338.11685f, 37.9246f), Rotation = new Quaternion(0f, 0f, 0.8870108f, 0.4617486f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2723.0989f, -337.03912f, 37.9246f), Rotation = new Quaternion(0f, 0f, 0.8870108f, 0.4617486f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2709.899f, -301.31232f, 37.62474f), Rotation = new Quaternion(0f, 0f, 0.8870108f, 0.4617486f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2720.91f, -280.25858f, 37.62474f), Rotation = new Quaternion(0f, 0f, 0.9961947f, 0.08715578f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2848.3188f, -325.6307f, 63.133236f), Rotation = new Quaternion(0f, 0f, 0.9990483f, 0.043619424f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2850.5789f, -342.57425f, 63.13324f), Rotation = new Quaternion(0f, 0f, -0.6087614f, -0.79335344f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2836.5413f, -346.65784f, 63.13324f), Rotation = new Quaternion(0f, 0f, -0.8433915f, -0.5372997f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2814.7366f, -351.27576f, 49.04495f), Rotation = new Quaternion(0f, 0f, -0.92387956f, -0.38268352f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2789.5315f, -354.60678f, 49.044945f), Rotation = new Quaternion(0f, 0f, -0.99904823f, 0.043619335f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2762.7507f, -381.7288f, 67.176025f), Rotation = new Quaternion(0f, 0f, 0.46174854f, 0.887011f) },
                new MapLightEntity { ModelName = "prop_streetlight_05_b", Position = new Vector3(-2753.0503f, -390.98325f, 37.78238f), Rotation = new Quaternion(0f, 0f, -0.99904823f, -0.043619603f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2764.7717f, -426.85498f, 66.95856f), Rotation = new Quaternion(0f, 0f, 0.38268334f, 0.92387956f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2756.573f, -420.86337f, 96.02392f), Rotation = new Quaternion(0f, 0f, 0.9238795f, 0.3826836f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2750.5586f, -411.91803f, 97.88494f), Rotation = new Quaternion(0f, 0f, 0.976296f, 0.21643977f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2773.5156f, -425.36685f, 102.589355f), Rotation = new Quaternion(0f, 0f, 0.976296f, 0.21643977f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2781.2732f, -417.85202f, 104.35888f), Rotation = new Quaternion(0f, 0f, 0.9914449f, 0.13052635f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2794.9543f, -403.88483f, 104.35888f), Rotation = new Quaternion(0f, 0f, 0.7933533f, 0.60876155f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2786.2402f, -378.2085f, 104.35888f), Rotation = new Quaternion(0f, 0f, 0.76604444f, 0.6427877f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2793.934f, -378.2085f, 104.35888f), Rotation = new Quaternion(0f, 0f, 0.76604444f, 0.6427877f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2782.3113f, -351.40338f, 104.35887f), Rotation = new Quaternion(0f, 0f, 0.76604444f, 0.6427877f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2793.356f, -351.40338f, 104.35887f), Rotation = new Quaternion(0f, 0f, 0.76604444f, 0.6427877f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2771.913f, -338.50565f, 104.35887f), Rotation = new Quaternion(0f, 0f, 0.9961947f, -0.08715562f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2771.913f, -326.58072f, 104.35887f), Rotation = new Quaternion(0f, 0f, 0.9961947f, -0.08715562f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2771.913f, -315.46298f, 104.35887f), Rotation = new Quaternion(0f, 0f, 0.9961947f, -0.08715562f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2718.3293f, -307.5604f, 54.953568f), Rotation = new Quaternion(0f, 0f, 0.9659259f, -0.258819f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2708.9355f, -324.56058f, 54.953568f), Rotation = new Quaternion(0f, 0f, 0.84339154f, -0.5372996f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2739.2197f, -341.99283f, 54.953568f), Rotation = new Quaternion(0f, 0f, 0.84339154f, -0.5372996f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2731.2307f, -156.24672f, 32.996506f), Rotation = new Quaternion(0f, 0f, 0.9659259f, -0.25881904f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2703.3618f, -172.33694f, 32.996506f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2678.191f, -186.91728f, 32.996506f), Rotation = new Quaternion(0f, 0f, 0.8870109f, 0.4617487f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2764.4216f, -135.47595f, 31.72669f), Rotation = new Quaternion(0f, 0f, 0.8433915f, 0.5372997f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2718.9011f, -138.61363f, 29.088387f), Rotation = new Quaternion(0f, 0f, 0.9659259f, -0.25881904f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2705.59f, -120.00357f, 23.258f), Rotation = new Quaternion(0f, 0f, 0.9659259f, -0.25881904f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2690.134f, -98.46016f, 19.165699f), Rotation = new Quaternion(0f, 0f, 0.9659259f, -0.25881904f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2751.6174f, -116.72119f, 26.869514f), Rotation = new Quaternion(0f, 0f, 0.8433915f, 0.5372997f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2739.851f, -96.57545f, 22.171082f), Rotation = new Quaternion(0f, 0f, 0.8433915f, 0.5372997f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2725.0085f, -73.94703f, 16.17888f), Rotation = new Quaternion(0f, 0f, 0.8433915f, 0.5372997f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2666.9097f, -170.80609f, 28.213114f), Rotation = new Quaternion(0f, 0f, 0.8870109f, 0.4617487f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2654.643f, -152.67642f, 24.625143f), Rotation = new Quaternion(0f, 0f, 0.8870109f, 0.4617487f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2640.8503f, -132.9784f, 19.36912f), Rotation = new Quaternion(0f, 0f, 0.92387956f, 0.38268352f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2691.5151f, -155.4183f, 28.225437f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2676.231f, -133.59021f, 22.923721f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) },
                new MapLightEntity { ModelName = "prop_ind_light_03a", Position = new Vector3(-2660.4692f, -111.08027f, 17.415802f), Rotation = new Quaternion(0f, 0f, 0.953717f, -0.3007058f) }
            };

            // Ground positions for the spotlight pairs. The length of this array also sets the
            // length of _spotAngleData.
            _groundPoints = new Vector3[]
            {
                new Vector3(-2837.71f, -420.54f, 37.89f), new Vector3(-2858.89f, -446.02f, 37.89f),
                new Vector3(-2877.83f, -389.33f, 37.9f), new Vector3(-2875.64f, -344.45f, 37.92f),
                new Vector3(-2857.06f, -304.19f, 37.9f), new Vector3(-2828.34f, -256.96f, 37.89f),
                new Vector3(-2798.52f, -218.07f, 37.9f), new Vector3(-2748.25f, -213.53f, 37.92f),
                new Vector3(-2704.91f, -225.9f, 37.92f), new Vector3(-2681.74f, -268.16f, 37.9f),
                new Vector3(-2748.55f, -361.7f, 38f), new Vector3(-2781.71f, -368.47f, 37.92f),
                new Vector3(-2819.35f, -361.56f, 33.76f), new Vector3(-2839.09f, -327.85f, 33.43f),
                new Vector3(-2828.7f, -285.83f, 33.44f), new Vector3(-2801.3f, -251.6f, 37.9f),
                new Vector3(-2768.38f, -235.44f, 37.99f), new Vector3(-2731.9f, -245.21f, 37.9f),
                new Vector3(-2720.43f, -267.51f, 38.04f), new Vector3(-2710.1f, -304.91f, 37.9f),
                new Vector3(-2685.73f, -318.38f, 37.9f), new Vector3(-2689.84f, -378.77f, 37.92f),
                new Vector3(-2731.92f, -440.02f, 37.91f), new Vector3(-2762.76f, -459.84f, 37.93f),
                new Vector3(-2805.73f, -449.77f, 37.92f), new Vector3(-2710.66f, -323.27f, 37.36f),
                new Vector3(-2724.22f, -348.89f, 37.89f), new Vector3(-2732.96f, -157.49f, 35.27f),
                new Vector3(-2767.23f, -173.71f, 39.36f), new Vector3(-2746.97f, -340.01f, 34.74f),
                new Vector3(-2730.91f, -329.38f, 35.59f), new Vector3(-2731.36f, -307.74f, 36.43f),
                new Vector3(-2754.24f, -296.13f, 36.26f), new Vector3(-2770.62f, -291.28f, 36f),
                new Vector3(-2776.88f, -317.22f, 34.81f), new Vector3(-2779.08f, -328.71f, 34.72f),
                new Vector3(-2795.46f, -312.24f, 34.72f), new Vector3(-2817.28f, -312.53f, 34.72f),
                new Vector3(-2807.94f, -289.31f, 34.97f), new Vector3(-2799.23f, -274.43f, 35.97f),
                new Vector3(-2776.37f, -275.22f, 36.47f), new Vector3(-2741.03f, -275.76f, 37.42f),
                new Vector3(-2752.02f, -260.03f, 37.73f), new Vector3(-2776.04f, -244.12f, 37.7f)
            };

            // Allocated to match _groundPoints so both arrays can share pointIdx.
            _spotAngleData = new SpotAngles8[_groundPoints.Length];
            for (int i = 0; i < _spotAngleData.Length; i++)
            {
                // Each angle is 20 plus a whole number from 0 to 5000 divided by 100, so from
                // 20.00 to 70.00 degrees in steps of 0.01. For example, a draw of 1234 gives
                // 32.34.
                _spotAngleData[i].T0 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T1 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T2 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T3 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T4 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T5 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T6 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
                _spotAngleData[i].T7 = SwingBaseOffsetDeg + _rand.Next(0, 5001) / 100f;
            }

            // An audio setup failure must not stop the script from loading. Lights and spotlights
            // still run without sound: what was built is released, so no tick uses a half-built
            // player.
            try { InitNAudioAudio(); } catch { OnScriptAbortCleanup(this, EventArgs.Empty); }
            // Subscribed only after the audio attempt, so no tick runs while audio objects are
            // still being built.
            Tick += OnGameFrameUpdate;
            // Frees the audio objects when the script is aborted.
            Aborted += OnScriptAbortCleanup;
        }

        /// <summary>
        /// Reads the embedded WAV resource into memory and builds a looping player at zero volume.
        /// If the resource is missing, it returns early, AudioPlayer stays null and the tick skips
        /// all audio work.
        /// </summary>
        private void InitNAudioAudio()
        {
            var asm = Assembly.GetExecutingAssembly();
            var resName = "WaterParkAudioSphere666.voice.wav";
            // Returns null when no resource has this exact name, which the next line handles.
            Stream stream = asm.GetManifestResourceStream(resName);
            if (stream == null) return;

            // A copy in memory lets the resource stream be disposed at once while the reader keeps
            // a stream it can seek, which looping needs.
            _audioZone.AudioMemoryStream = new MemoryStream();
            stream.CopyTo(_audioZone.AudioMemoryStream);
            stream.Dispose();
            // CopyTo leaves the position at the end. Without this rewind the reader would find no
            // header to read and would throw.
            _audioZone.AudioMemoryStream.Position = 0;
            // The looping wrapper rewinds the reader at end of data, so playback never runs out.
            _audioZone.WaveStream = new LoopWaveStream(new WaveFileReader(_audioZone.AudioMemoryStream));
            _audioZone.AudioPlayer = new WaveOutEvent();
            // Init must come before any Play call. The tick only calls Play after this method has
            // finished.
            _audioZone.AudioPlayer.Init(_audioZone.WaveStream);
            // Playback starts silent. The tick's easing then raises the volume smoothly, so there
            // is no sudden jump when play begins.
            _audioZone.AudioPlayer.Volume = 0f;
        }

        /// <summary>
        /// Maps distance to volume: MaxVolume up to MinDistance, MinVolume from MaxDistance on, and
        /// a straight-line blend in between.
        /// </summary>
        private float GetVolumeByDistance(float distance)
        {
            if (distance <= SingleAudioZone.MinDistance) return SingleAudioZone.MaxVolume;
            if (distance >= SingleAudioZone.MaxDistance) return SingleAudioZone.MinVolume;
            // Where the distance lies between the two limits, from 0 to 1. A distance exactly
            // halfway gives 0.5.
            float ratio = (distance - SingleAudioZone.MinDistance) / (SingleAudioZone.MaxDistance - SingleAudioZone.MinDistance);
            // With ratio 0.5 this gives the mean of MaxVolume and MinVolume. With ratio 0 it gives
            // MaxVolume.
            float volume = SingleAudioZone.MaxVolume - ratio * (SingleAudioZone.MaxVolume - SingleAudioZone.MinVolume);
            // Rounded to four decimal places before being returned as the easing target.
            return (float)Math.Round(volume, 4);
        }

        /// <summary>
        /// Releases audio objects, player first, then the streams it reads from. Each field is set
        /// to null, so a second call, such as Aborted after a failed setup, finds nothing left to
        /// release.
        /// </summary>
        private void OnScriptAbortCleanup(object sender, EventArgs e)
        {
            if (_audioZone.AudioPlayer != null)
            {
                // Stops playback before Dispose, so the output device stops pulling data from the
                // streams released below.
                _audioZone.AudioPlayer.Stop();
                _audioZone.AudioPlayer.Dispose();
                _audioZone.AudioPlayer = null;
            }
            if (_audioZone.WaveStream != null)
            {
                // Disposing the loop wrapper also disposes the wave reader inside it.
                _audioZone.WaveStream.Dispose();
                _audioZone.WaveStream = null;
            }
            if (_audioZone.AudioMemoryStream != null)
            {
                _audioZone.AudioMemoryStream.Dispose();
                _audioZone.AudioMemoryStream = null;
            }
        }

        /// <summary>
        /// Standard quaternion to Euler conversion. The result is packed as (pitch, roll, yaw) in
        /// degrees, the form CreateProp takes. For example, (0, 0, 0.7071, 0.7071) gives yaw
        /// atan2(1, 0) = 90, with pitch and roll 0.
        /// </summary>
        private Vector3 QuatToEuler(Quaternion q)
        {
            // Copies the components into locals to keep the formulas short.
            float x = q.X, y = q.Y, z = q.Z, w = q.W;
            // Roll comes from the rotation about the X axis. When X and Y are zero, as in most
            // entries of _mapLights, t0 is 0 and t1 is 1, so roll is 0.
            float t0 = 2.0f * (w * x + y * z);
            float t1 = 1.0f - 2.0f * (x * x + y * y);
            float roll = (float)Math.Atan2(t0, t1);
            // Sine of the pitch. Rounding in the inputs can push it slightly past ±1.
            float t2 = 2.0f * (w * y - z * x);
            float pitch;
            // Past ±1, Asin would return NaN, so pitch is clamped to ±90 degrees with the sign of
            // t2.
            if (Math.Abs(t2) >= 1.0f) pitch = (float)(Math.PI / 2.0) * Math.Sign(t2);
            else pitch = (float)Math.Asin(t2);
            // Yaw terms. For (0, 0, -0.4617486, 0.8870108), t3 is -0.81915 and t4 is 0.57358, so
            // yaw is atan2(-0.81915, 0.57358), which is -55 degrees.
            float t3 = 2.0f * (w * z + x * y);
            float t4 = 1.0f - 2.0f * (y * y + z * z);
            float yaw = (float)Math.Atan2(t3, t4);
            float toDeg = 180f / (float)Math.PI;
            // Packed as pitch, roll, yaw, the order the summary gives for CreateProp.
            return new Vector3(pitch * toDeg, roll * toDeg, yaw * toDeg);
        }

        /// <summary>
        /// Creates the prop for one entry unless a live entity already sits behind its stored
        /// handle. It gives up quietly if the model does not load.
        /// </summary>
        private void SpawnSingleLight(MapLightEntity light)
        {
            // Only a handle other than -1 is checked against the world. Otherwise the prop is
            // created.
            if (light.EntityHandle != -1)
            {
                Entity existEntity = Entity.FromHandle(light.EntityHandle);
                // The stored prop still exists, so no second copy is made.
                if (existEntity != null && existEntity.Exists())
                    return;
            }

            Model model = new Model(light.ModelName);
            // Asks the game to load the model. The loop below waits for that load.
            model.Request(0);
            int timer = 0;
            // Waits for the model for up to 300 yields. Each Script.Yield hands control back to
            // the game for a frame, so this tick pauses while the game keeps running.
            while (!model.IsLoaded && timer < 300)
            {
                Script.Yield();
                timer++;
            }
            // After 300 yields without a loaded model, this entry is left without a prop. The
            // caller still moves its index past it.
            if (!model.IsLoaded) return;

            Vector3 euler = QuatToEuler(light.Rotation);
            // Takes the Euler angles built above. The handle is stored next, so later calls can
            // find this prop.
            Prop prop = World.CreateProp(model, light.Position, euler, false, false);
            light.EntityHandle = prop.Handle;
            // Sets the prop's level-of-detail distance to 200.
            prop.LodDistance = 200;
            // Lets the game unload the model resource, since the prop now exists and keeps its own
            // reference.
            model.MarkAsNoLongerNeeded();
        }

        /// <summary>
        /// Per-frame handler. Its order is spawning, then audio, then the night check, then
        /// spotlight drawing. The night check returns early, so audio is updated in daytime too,
        /// while spotlights are drawn only at night.
        /// </summary>
        private void OnGameFrameUpdate(object sender, EventArgs args)
        {
            if (!_spawnDone)
            {
                _tickCounter++;
                // Spawning starts only after 90 ticks, about 1.5 seconds at 60 fps.
                if (_tickCounter >= 90)
                {
                    // Spreads prop creation over several ticks, up to five per tick, rather than
                    // creating the whole list at once.
                    int BatchSize = 5;
                    for (int i = 0; i < BatchSize; i++)
                    {
                        // Stops mid-batch when the list runs out. For example, with two entries
                        // left, only two are spawned.
                        if (_spawnIndex >= _mapLights.Length) break;
                        SpawnSingleLight(_mapLights[_spawnIndex]);
                        _spawnIndex++;
                    }
                    // Once the index reaches the end, the spawning block is skipped on every later
                    // tick.
                    if (_spawnIndex >= _mapLights.Length) _spawnDone = true;
                }
            }

            Ped player = Game.Player.Character;
            Vector3 playerPos = player.Position;

            // Game.LastFrameTime is the length of the last frame in seconds. Adding it up makes
            // the animation speed independent of frame rate.
            _globalAnimTimer += Game.LastFrameTime;
            float distanceToAudioCenter = Vector3.Distance(playerPos, _audioZone.SphereCenter);
            // The target is worked out every tick, even when no player exists. It is only applied
            // when AudioPlayer is not null.
            float targetVolume = GetVolumeByDistance(distanceToAudioCenter);
            if (_audioZone.AudioPlayer != null)
            {
                // Eases the player volume toward the target. At 60 fps the frame time is about
                // 0.0167 s, so each frame closes about 13% of the gap and the change reaches most
                // of the way within half a second. A frame of 1/8 s or longer closes the whole gap.
                float volumeChangeRate = Math.Min(1f, 8f * Game.LastFrameTime);
                _audioZone.AudioPlayer.Volume += (targetVolume - _audioZone.AudioPlayer.Volume) * volumeChangeRate;
                // Inside the sphere's range, playback runs. Outside it, playback pauses. The
                // volume is still eased while paused.
                if (distanceToAudioCenter <= _audioZone.SphereRange)
                {
                    // The AudioIsPlaying flag means Play is called only on the change from outside
                    // to inside, not every frame.
                    if (!_audioZone.AudioIsPlaying) { _audioZone.AudioPlayer.Play(); _audioZone.AudioIsPlaying = true; }
                }
                else
                {
                    // Pause keeps the read position, so coming back into range resumes where the
                    // sound stopped.
                    if (_audioZone.AudioIsPlaying) { _audioZone.AudioPlayer.Pause(); _audioZone.AudioIsPlaying = false; }
                }
            }

            // Current in-game hour, from 0 to 23.
            int hour = Function.Call<int>(Hash.GET_CLOCK_HOURS);
            // Night covers hours 19 to 23 and 0 to 5. Hour 6 counts as day.
            bool isNightTime = (hour >= 19 || hour < 6);
            // The spot light drawing calls below last a single frame, so returning here stops the
            // spotlights straight away at 6:00.
            if (!isNightTime) return;

            // Phase of the brightness pulse in radians. At a timer of 1.8 seconds, a quarter of
            // 7.2, it is π/2 and the sine reaches its peak of 1.
            float breathAngle = (float)(2.0f * Math.PI * (_globalAnimTimer / BreathCycleTotalSec));
            float alphaSin = (float)Math.Sin(breathAngle);
            // Maps a sine from -1 to 1 onto 0.25 to 1.0. At the peak, (1 + 1) × 0.375 + 0.25 =
            // 1.0. At the trough, 0 + 0.25 = 0.25.
            float colorScale = ((alphaSin + 1f) * 0.375f + 0.25f);
            // Maps the same sine onto 1.0 to 1.5, so range and brightness grow by up to half as
            // the colours brighten.
            float rangeIntensityScale = ((alphaSin + 1f) / 2f * 0.5f + 1f);

            // Swing angle in degrees, from -40 to 80. It is the same for every ground point, so
            // all spotlights sweep together.
            float swingDeg = (float)(Math.Sin(_globalAnimTimer * SwingSpeed) * SwingTotalDeg + SwingBaseOffsetDeg);
            float swingRad = swingDeg * (float)Math.PI / 180f;
            // Turns the swing angle into a sideways offset of length 28. At 0 degrees it is (28,
            // 0), and at 90 degrees it is (0, 28).
            float offsetX = (float)(Math.Cos(swingRad) * SideOffsetMag);
            float offsetY = (float)(Math.Sin(swingRad) * SideOffsetMag);

            // For each ground point, eight beams are drawn upward from the ground and eight
            // downward from the sky position, each only when the player is near that position.
            for (int pointIdx = 0; pointIdx < _groundPoints.Length; pointIdx++)
            {
                Vector3 groundPos = _groundPoints[pointIdx];
                Vector3 skyPos = new Vector3(groundPos.X, groundPos.Y, groundPos.Z + SkyHeightOffset);

                float distGround = Vector3.Distance(playerPos, groundPos);
                float distSky = Vector3.Distance(playerPos, skyPos);

                // The point is skipped only when both of its positions are out of range. The
                // per-position checks further down decide which of the two is drawn.
                if (distGround > RenderCutDistance && distSky > RenderCutDistance) continue;

                SpotAngles8 spotData = _spotAngleData[pointIdx];
                // Copies the eight struct fields into an array so the spot loop can index them by
                // spotIdx.
                float[] spotAngles = new float[] { spotData.T0, spotData.T1, spotData.T2, spotData.T3, spotData.T4, spotData.T5, spotData.T6, spotData.T7 };

                for (int spotIdx = 0; spotIdx < SpotCountPerPoint; spotIdx++)
                {
                    // Spreads the eight spots around the full circle, 45 degrees apart: spot 0 at
                    // 0, spot 2 at 90, spot 4 at 180.
                    float horizonRad = spotIdx * (float)(Math.PI / 4d);
                    // Tilt of this spot from vertical, between 20 and 70 degrees, fixed at load.
                    float vecAngleDeg = spotAngles[spotIdx];
                    float vecAngleRad = vecAngleDeg * (float)Math.PI / 180f;

                    // Unit-length cone direction: heading from horizonRad, tilt from vecAngleRad,
                    // and Z pointing up.
                    float dirGx = (float)Math.Cos(horizonRad) * (float)Math.Sin(vecAngleRad);
                    float dirGy = (float)Math.Sin(horizonRad) * (float)Math.Sin(vecAngleRad);
                    float dirGz = (float)Math.Cos(vecAngleRad);

                    // The sky spot uses the same heading and tilt as the ground spot, but with Z
                    // negated so it points down.
                    float dirSx = (float)Math.Cos(horizonRad) * (float)Math.Sin(vecAngleRad);
                    float dirSy = (float)Math.Sin(horizonRad) * (float)Math.Sin(vecAngleRad);
                    float dirSz = -(float)Math.Cos(vecAngleRad);

                    // Adds the shared swing shift (offset / 100, length 0.28) and scales the
                    // upward part to 40%. For spot 0 with a tilt of 20 degrees and swing 0, this
                    // gives (0.342 + 0.28, 0, 0.940 × 0.4 = 0.376).
                    Vector3 groundDir = new Vector3(dirGx + offsetX / 100f, dirGy + offsetY / 100f, (dirGz * 40f / 100f));

                    // Same heading and swing as the ground direction, with the downward part
                    // scaled to 35%.
                    Vector3 skyDir = new Vector3(dirSx + offsetX / 100f, dirSy + offsetY / 100f, (dirSz * 35f / 100f));

                    // The colour phase of the spot. Steps of π/2 repeat the sine every four spots,
                    // so spots 0–3 and 4–7 get the same four colours.
                    float colorPhase = (float)(spotIdx * Math.PI / 2f);
                    // Each channel is a sine shifted by about a third and two thirds of a turn,
                    // mapped to 1 to 255 and then scaled by the pulse. For spot 0 at full scale,
                    // this gives R 128, G 238, B 18.
                    int spotR = (int)((Math.Sin(colorPhase) * 127d + 128d) * colorScale);
                    int spotG = (int)((Math.Sin(colorPhase + 2.0943f) * 127d + 128d) * colorScale);
                    int spotB = (int)((Math.Sin(colorPhase + 4.1887f) * 127d + 128d) * colorScale);

                    // With the pulse scale between 1.0 and 1.5, the range runs from 320 to 480 and
                    // the brightness from 52 to 78.
                    float baseRange = 320f * rangeIntensityScale;
                    float baseIntensity = 52f * rangeIntensityScale;

                    // The ground beam is drawn only when the player is within range of the ground
                    // position.
                    if (distGround <= RenderCutDistance)
                    {
                        // Draws for this frame only. The last three arguments are the same for
                        // every spot.
                        Function.Call(Hash.DRAW_SPOT_LIGHT, groundPos.X, groundPos.Y, groundPos.Z, groundDir.X, groundDir.Y, groundDir.Z, spotR, spotG, spotB, baseRange, baseIntensity, 0.35f, 0.015f, 0.0f);
                    }

                    // The sky beam gets its own distance check, since it sits 300 m higher and can
                    // be in range when the ground point is not.
                    if (distSky <= RenderCutDistance)
                    {
                        Function.Call(Hash.DRAW_SPOT_LIGHT, skyPos.X, skyPos.Y, skyPos.Z, skyDir.X, skyDir.Y, skyDir.Z, spotR, spotG, spotB, baseRange, baseIntensity, 0.35f, 0.015f, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a wave stream so reads never hit the end. A short read rewinds the source to
        /// position 0 and fills the rest of the buffer from the start.
        /// </summary>
        private class LoopWaveStream : WaveStream
        {
            private readonly WaveStream _sourceStream;
            public LoopWaveStream(WaveStream source) => _sourceStream = source;
            public override WaveFormat WaveFormat => _sourceStream.WaveFormat;
            /// <summary>
            /// Length and Position pass through to the source, so a reported position never goes
            /// past the source length.
            /// </summary>
            public override long Length => _sourceStream.Length;
            public override long Position
            {
                get => _sourceStream.Position;
                set => _sourceStream.Position = value;
            }
            public override int Read(byte[] buffer, int offset, int count)
            {
                // A read at or near the end of the data returns fewer bytes than asked for, which
                // starts the wrap-around below.
                int totalRead = _sourceStream.Read(buffer, offset, count);
                if (totalRead < count)
                {
                    // Rewinds to position 0, the first byte of the source's audio data, not of the
                    // file, so the header is not played.
                    _sourceStream.Position = 0;
                    // Fills the rest of the buffer from the start in one further read. For
                    // example, a request of 4000 bytes with 1000 left returns 1000 + 3000 = 4000.
                    totalRead += _sourceStream.Read(buffer, offset + totalRead, count - totalRead);
                }
                // Returns the total across both reads. Returning the full count keeps the player
                // from treating the stream as finished.
                return totalRead;
            }
            protected override void Dispose(bool disposing)
            {
                // Disposes the wrapped source only on an explicit Dispose, then lets the base
                // class finish.
                if (disposing) _sourceStream.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
