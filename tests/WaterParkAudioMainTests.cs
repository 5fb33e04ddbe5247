/*
 * Checks when and where map-light props appear, how voice playback follows the player's distance
 * from AudioCentre, how night spotlights are drawn and animated, and what happens without a device
 * and on abort. Each test resets the world and builds a fresh script in Start, advances frames
 * with Run, reads World.Props, World.DrawnSpotLights and the captured device, and raises Aborted
 * at the end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GTA;
using GTA.Math;
using NAudio.Wave;
using WaterParkAudioSphere666;
using Xunit;

// The game world and the sound device are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaterParkAudioSphere666.Tests
{
    public class WaterParkAudioMainTests
    {
        private static readonly Vector3 AudioCentre = new Vector3(-2829.59f, -330.97f, 38.99f);
        // A listed ground point with every other listed point within 300 m of it.
        private static readonly Vector3 CentralPoint = new Vector3(-2781.71f, -368.47f, 37.92f);
        /// <summary>
        /// Every listed ground point is within 300 m of CentralPoint, so this is how many ground
        /// lights one frame draws there.
        /// </summary>
        private const int GroundPointCount = 44;
        /// <summary>
        /// Playing more than twice this many bytes shows the provider keeps returning data past
        /// that length.
        /// </summary>
        private const int VoiceDataBytes = 8000;

        private WaterParkAudioMain _script;
        private WaveOutEvent _device;

        // Does what the host does when it loads the script.
        private void Start(int hour, Vector3 playerPosition)
        {
            // Props is static, so each test clears it; handles keep rising across tests, which
            // still keeps Props in creation order.
            World.Props.Clear();
            World.ClockHours = hour;
            Game.LastFrameTime = 1f / 60f;
            Game.Player.Character.Position = playerPosition;
            // Comparing Latest before and after proves _device is this script's new device, not an
            // earlier test's.
            WaveOutEvent before = WaveOutEvent.Latest;
            _script = new WaterParkAudioMain();
            _device = WaveOutEvent.Latest;
            Assert.NotSame(before, _device);
        }

        private void Run(int frames)
        {
            // Each RaiseTick first runs NextFrame, which advances model loading and clears the
            // previous frame's spot lights.
            for (int i = 0; i < frames; i++) _script.RaiseTick();
        }

        private static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 5000) Thread.Sleep(10);
            Assert.True(condition());
        }

        private static Vector3 Position(object[] spotLight)
        {
            // Arguments 0 to 2 are read as the light's position, so grouping by this gathers each
            // light's beams.
            return new Vector3((float)spotLight[0], (float)spotLight[1], (float)spotLight[2]);
        }

        [Fact]
        public void MapLightsSpawnFiveATickFromTick90AtTheirListedPlacesOnce()
        {
            // The player starts thousands of metres away and props still spawn, so spawning does
            // not wait for the player to come near.
            Start(12, new Vector3(0f, 0f, 0f));
            Run(89);
            Assert.Empty(World.Props);
            Run(1);
            Assert.Equal(5, World.Props.Count);
            Run(1);
            Assert.Equal(10, World.Props.Count);
            // At five a tick, 119 props need 24 ticks from tick 90; the extra ticks show none is
            // made twice.
            Run(100);
            Prop[] props = World.Props.Values.ToArray();
            Assert.Equal(119, props.Length);
            Assert.Equal(119, props.Select(p => p.Position).Distinct().Count());
            Assert.All(props, p => Assert.Equal(200, p.LodDistance));
            // Props is ordered by rising handle, so props[0] is the first prop created and
            // props[118] the last.
            Assert.Equal(new Vector3(-2764.127f, -208.2752f, 37.750275f), props[0].Position);
            Assert.Equal(new Vector3(-2660.4692f, -111.08027f, 17.415802f), props[118].Position);
            // The rotation is passed as (pitch, roll, yaw) in degrees; turned back into a quaternion
            // it gives the listed one.
            Assert.Equal(new Vector3(0f, 0f, 0f), props[0].Rotation);
            Assert.Equal(-55.0, props[1].Rotation.Z, 3);
            Quaternion listed = new Quaternion(-0.06508461f, -0.20642215f, -0.9311101f, 0.2935777f);
            Vector3 r = props[58].Rotation;
            double half = Math.PI / 360;
            // Half-angle cosines and sines of X as pitch, Y as roll and Z as yaw, combined below
            // in the usual Euler-to-quaternion form.
            double cp = Math.Cos(r.X * half), sp = Math.Sin(r.X * half), cr = Math.Cos(r.Y * half), sr = Math.Sin(r.Y * half), cy = Math.Cos(r.Z * half), sy = Math.Sin(r.Z * half);
            Assert.Equal(listed.X, sr * cp * cy - cr * sp * sy, 4);
            Assert.Equal(listed.Y, cr * sp * cy + sr * cp * sy, 4);
            Assert.Equal(listed.Z, cr * cp * sy - sr * sp * cy, 4);
            Assert.Equal(listed.W, cr * cp * cy + sr * sp * sy, 4);
            _script.RaiseAborted();
        }

        [Fact]
        public void VoiceLoopsInsideTheZoneFadesLinearlyAndPausesOutside()
        {
            Start(12, new Vector3(AudioCentre.X + 50f, AudioCentre.Y, AudioCentre.Z));
            Run(1);
            Assert.Equal(PlaybackState.Playing, _device.PlaybackState);
            // Starts silent and closes 8 x 1/60 of the gap to 0.75 a frame.
            Assert.Equal(0.1, _device.Volume, 4);
            Run(119);
            Assert.Equal(0.75, _device.Volume, 3);
            // Played past the file's length, it keeps reading.
            WaitFor(() => _device.BytesPlayed > 2 * VoiceDataBytes);
            Assert.Equal(PlaybackState.Playing, _device.PlaybackState);

            Game.Player.Character.Position = new Vector3(AudioCentre.X + 201f, AudioCentre.Y, AudioCentre.Z);
            Run(1);
            Assert.Equal(PlaybackState.Paused, _device.PlaybackState);
            // A timed wait on the device thread lasts at most about a tenth of a second, so after
            // 150 ms no read is in flight and the next 300 ms must add no bytes.
            Thread.Sleep(150);
            long pausedAt = _device.BytesPlayed;
            Thread.Sleep(300);
            Assert.Equal(pausedAt, _device.BytesPlayed);

            Game.Player.Character.Position = new Vector3(AudioCentre.X + 150f, AudioCentre.Y, AudioCentre.Z);
            // Back inside at 150 m, Play pulses the waiting device thread, so reading resumes.
            Run(1);
            Assert.Equal(PlaybackState.Playing, _device.PlaybackState);
            WaitFor(() => _device.BytesPlayed > pausedAt);

            // A frame hitch closes the whole gap and no more.
            Game.LastFrameTime = 0.5f;
            // 8 x 0.5 = 4 times the gap would overshoot; at 150 m the volume lands on 0.25
            // instead.
            Run(1);
            Assert.Equal(0.25, _device.Volume, 4);
            _script.RaiseAborted();
        }

        [Fact]
        public void WithoutASoundDeviceTheLightsRunAndThePlayerIsReleased()
        {
            // NoDevice makes Init throw; the finally clears it even if Start fails, so later tests
            // get a device.
            WaveOutEvent.NoDevice = true;
            try
            {
                Start(22, CentralPoint);
            }
            finally
            {
                WaveOutEvent.NoDevice = false;
            }
            // Props start at tick 90, five a tick, so ticks 90 to 95 make 30.
            Run(95);
            Assert.Equal(30, World.Props.Count);
            Assert.NotEmpty(World.DrawnSpotLights);
            Assert.True(_device.IsDisposed);
            _script.RaiseAborted();
        }

        [Fact]
        public void AtNightEachLightWithin300mDrawsEightBeams()
        {
            Start(22, CentralPoint);
            // One tick at hour 22 is enough; DrawnSpotLights holds only that tick's calls.
            Run(1);
            var lights = World.DrawnSpotLights.GroupBy(Position).ToArray();
            Assert.All(lights, light => Assert.Equal(8, light.Count()));
            Assert.All(lights, light => Assert.True(Vector3.Distance(CentralPoint, light.Key) <= 300f));
            // Ground beams lean up, sky beams 300 m above them lean down.
            var ground = lights.Where(light => light.All(beam => (float)beam[5] > 0f)).Select(light => light.Key).ToArray();
            var sky = lights.Where(light => light.All(beam => (float)beam[5] < 0f)).Select(light => light.Key).ToArray();
            Assert.Equal(GroundPointCount, ground.Length);
            Assert.Contains(CentralPoint, ground);
            Assert.NotEmpty(sky);
            Assert.Equal(lights.Length, ground.Length + sky.Length);
            foreach (Vector3 point in ground)
            {
                Vector3 above = new Vector3(point.X, point.Y, point.Z + 300f);
                // A sky light sits above a ground point exactly when that raised point is itself
                // within 300 m of the player.
                Assert.Equal(Vector3.Distance(CentralPoint, above) <= 300f, sky.Contains(above));
            }
            _script.RaiseAborted();
        }

        [Theory]
        [InlineData(5, true)]
        [InlineData(6, false)]
        [InlineData(18, false)]
        [InlineData(19, true)]
        public void SpotlightsOnlyFrom19To0559WhileLightsAndVoiceAlwaysRun(int hour, bool night)
        {
            // Hours 5 and 19 draw spotlights, 6 and 18 do not; 95 ticks also reach 30 props as
            // above.
            Start(hour, CentralPoint);
            Run(95);
            Assert.Equal(night, World.DrawnSpotLights.Count > 0);
            Assert.Equal(30, World.Props.Count);
            Assert.Equal(PlaybackState.Playing, _device.PlaybackState);
            _script.RaiseAborted();
        }

        [Fact]
        public void BeamsBreatheTogetherAndSwingInStep()
        {
            Start(22, CentralPoint);
            Game.LastFrameTime = 0.05f;
            // 36 frames of 0.05 s reach the top of the 7.2 s breath, 108 its bottom.
            Run(36);
            object[][] top = World.DrawnSpotLights.ToArray();
            // Arguments 9 and 10 at the top are 1.5 times their bottom values, 480/320 and 78/52;
            // colour arguments 6 to 8 are checked in ranges to allow rounding.
            Assert.All(top, beam => Assert.Equal(480.0, (float)beam[9], 2));
            Assert.All(top, beam => Assert.Equal(78.0, (float)beam[10], 2));
            Assert.InRange((int)top[0][6], 127, 128);
            Assert.InRange((int)top[0][7], 237, 238);
            Assert.InRange((int)top[0][8], 17, 18);
            Run(1);
            // Every beam's direction moves by the same swing offset.
            object[][] next = World.DrawnSpotLights.ToArray();
            Assert.Equal(top.Length, next.Length);
            // The first beam's X and Y change is the swing offset; it must be non-zero so the loop
            // below tests something.
            float dx = (float)next[0][3] - (float)top[0][3], dy = (float)next[0][4] - (float)top[0][4];
            Assert.NotEqual(0f, dx);
            for (int i = 0; i < top.Length; i++)
            {
                Assert.Equal(dx, (float)next[i][3] - (float)top[i][3], 4);
                Assert.Equal(dy, (float)next[i][4] - (float)top[i][4], 4);
                // Z is unchanged, so the swing moves beams only in X and Y.
                Assert.Equal((float)top[i][5], (float)next[i][5]);
            }
            // 36 + 1 + 71 = 108 frames, 5.4 s, three quarters of the breath.
            Run(71);
            object[] bottom = World.DrawnSpotLights[0];
            Assert.Equal(320.0, (float)bottom[9], 2);
            Assert.Equal(52.0, (float)bottom[10], 2);
            Assert.InRange((int)bottom[6], 31, 32);
            Assert.InRange((int)bottom[7], 58, 59);
            Assert.InRange((int)bottom[8], 4, 5);
            _script.RaiseAborted();
        }

        [Fact]
        public void AbortStopsAndReleasesTheDeviceOnce()
        {
            Start(12, AudioCentre);
            Run(1);
            Assert.Equal(PlaybackState.Playing, _device.PlaybackState);
            _script.RaiseAborted();
            Assert.Equal(PlaybackState.Stopped, _device.PlaybackState);
            Assert.True(_device.IsDisposed);
            // A second abort must not throw.
            _script.RaiseAborted();
        }
    }
}
