using GTA;
using GTA.Math;
using NAudio.Wave;
using System.IO;

namespace WaterParkAudioSphere666
{
    //a simple object to store and spawn map lights
    public class MapLightEntity
    {
        public string ModelName;
        public Vector3 Position;
        public Quaternion Rotation;
        public int EntityHandle = -1; // -1 if doesn't exist in world
        public readonly float ActiveDistance = 200f; // how close the player has to come before it spawns the light.
    }

    //an object containing all the data required for a single zone/sphere which controls audio
    public class SingleAudioZone
    {
        public const float MinDistance = 0f;
        public const float MaxDistance = 200f;
        /// <summary>
        /// NAudio's WaveOutEvent.Volume accepts 0.0 to 1.0, so any volume worked out for a zone has
        /// to stay between MinVolume and MaxVolume.
        /// </summary>
        public const float MaxVolume = 1f;
        public const float MinVolume = 0f;

        // effectively the spawn point of the sphere.
        public Vector3 SphereCenter;

        // how far from the center it starts playing the audio at MAX volume. Then decays to MIN volume as the player gets closer the the SphereRange radius.
        public float SphereRange = 200f;

        /// <summary>
        /// These three fields are IDisposable and this class never disposes them, so whatever fills
        /// them must release them.
        /// </summary>
        public WaveOutEvent AudioPlayer; // the device that will be playing our audio.
        public MemoryStream AudioMemoryStream; // The Audio as a stream
        public WaveStream WaveStream; // the initial audio file, so we know how long it is;
        public bool AudioIsPlaying = false; // is it currently playing or not?
    }
}
