// Stand-in for NAudio.WinMM's wave-out device, which needs Windows' winmm.dll. It plays nothing:
// while playing it reads the provider on its own thread at the byte rate of the provider's
// WaveFormat, as the device does. In the game the real NAudio.WinMM takes its place.
using System;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOutEvent : IDisposable
    {
        private readonly object _gate = new object();
        private IWaveProvider _provider;
        private Thread _thread;
        private float _volume = 1f;

        public WaveOutEvent()
        {
            Latest = this;
        }

        // The device opened last, for the host's part to read.
        public static WaveOutEvent Latest { get; private set; }

        // When set, Init fails as it does on a machine with no sound output device.
        public static bool NoDevice { get; set; }

        public PlaybackState PlaybackState { get; private set; }
        public long BytesPlayed { get; private set; }
        public bool IsDisposed { get; private set; }

        public float Volume
        {
            get => _volume;
            set
            {
                if (value < 0f || value > 1f) throw new ArgumentOutOfRangeException(nameof(value), "Volume must be between 0.0 and 1.0");
                _volume = value;
            }
        }

        public void Init(IWaveProvider waveProvider)
        {
            if (NoDevice) throw new InvalidOperationException("No sound output device");
            _provider = waveProvider;
        }

        public void Play()
        {
            if (_provider == null) throw new InvalidOperationException("Must call Init first");
            lock (_gate)
            {
                PlaybackState = PlaybackState.Playing;
                Monitor.PulseAll(_gate);
            }
            if (_thread == null)
            {
                _thread = new Thread(Run) { IsBackground = true };
                _thread.Start();
            }
        }

        public void Pause()
        {
            lock (_gate)
            {
                if (PlaybackState == PlaybackState.Playing) PlaybackState = PlaybackState.Paused;
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                PlaybackState = PlaybackState.Stopped;
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                PlaybackState = PlaybackState.Stopped;
                IsDisposed = true;
                Monitor.PulseAll(_gate);
            }
            _thread?.Join();
        }

        // Reads a tenth of a second at a time, then waits for as long as that takes to play.
        private void Run()
        {
            WaveFormat format = _provider.WaveFormat;
            int chunk = Math.Max(format.BlockAlign, format.AverageBytesPerSecond / 10 / format.BlockAlign * format.BlockAlign);
            byte[] buffer = new byte[chunk];
            lock (_gate)
            {
                while (!IsDisposed)
                {
                    if (PlaybackState != PlaybackState.Playing)
                    {
                        Monitor.Wait(_gate);
                        continue;
                    }
                    int read = _provider.Read(buffer, 0, chunk);
                    if (read == 0)
                    {
                        PlaybackState = PlaybackState.Stopped;
                        continue;
                    }
                    BytesPlayed += read;
                    Monitor.Wait(_gate, TimeSpan.FromSeconds((double)read / format.AverageBytesPerSecond));
                }
            }
        }
    }
}
