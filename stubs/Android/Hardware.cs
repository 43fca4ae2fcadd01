// Stand-in for Mono.Android's Android.Hardware: the sensor manager delivers the device's sensor
// readings to the listeners registered for that sensor.
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1,
        Light = 5,
        Proximity = 8,
    }

    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3,
    }

    public enum SensorStatus
    {
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3,
    }

    public sealed class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type) { Type = type; }

        public SensorType Type { get; }
    }

    public sealed class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, float[] values)
        {
            Sensor = sensor;
            Values = values;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
        /// <summary>
        /// This stub always reports AccuracyHigh, while Android gives the accuracy the sensor
        /// reported for that reading.
        /// </summary>
        public SensorStatus Accuracy => SensorStatus.AccuracyHigh;
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public sealed class SensorManager : Java.Lang.Object
    {
        readonly List<Sensor> sensors;
        readonly List<(ISensorEventListener Listener, Sensor Sensor)> registered = new List<(ISensorEventListener, Sensor)>();

        internal SensorManager(IEnumerable<SensorType> types)
        {
            sensors = types.Select(t => new Sensor(t)).ToList();
        }

        public Sensor GetDefaultSensor(SensorType type) => sensors.FirstOrDefault(s => s.Type == type);

        /// <summary>
        /// The sampling period is ignored and OnAccuracyChanged is never called here, while Android
        /// uses the period as a rate hint and reports accuracy changes.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriod)
        {
            if (listener == null || sensor == null)
                return false;
            lock (registered)
                registered.Add((listener, sensor));
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (registered)
                registered.RemoveAll(r => r.Listener == listener);
        }

        internal int ListenerCount(SensorType type)
        {
            lock (registered)
                return registered.Count(r => r.Sensor.Type == type);
        }

        /// <summary>A reading of the device's sensor, handed to each listener registered for it.</summary>
        internal void Deliver(SensorType type, params float[] values)
        {
            (ISensorEventListener Listener, Sensor Sensor)[] targets;
            lock (registered)
                targets = registered.Where(r => r.Sensor.Type == type).ToArray();
            foreach (var t in targets)
                t.Listener.OnSensorChanged(new SensorEvent(t.Sensor, values));
        }
    }
}
