/*
 * Plain stand-in for the Vuforia engine: no camera and no recognition. Data sets are read from
 * their XML files, the tracker and camera keep what is set on them, and the host plays the camera
 * by reporting a tracking status to the object targets.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public interface Trackable
    {
        string Name { get; }
    }

    public class ObjectTarget : Trackable
    {
        private readonly Vector3 size;

        public ObjectTarget(string name, Vector3 size)
        {
            Name = name;
            this.size = size;
        }

        public string Name { get; private set; }

        public Vector3 GetSize()
        {
            return size;
        }
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            UNKNOWN,
            UNDEFINED,
            NOT_FOUND,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED
        }

        protected Trackable mTrackable;
        protected string mTrackableName;
        private Status status = Status.UNKNOWN;
        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public string TrackableName
        {
            get { return mTrackableName; }
        }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            return handlers.Remove(handler);
        }

        /// <summary>
        /// Host: the camera reports a status, which reaches the handlers while the tracker is started.
        /// </summary>
        public void OnTrackerUpdate(Status newStatus)
        {
            if (!TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive)
            {
                return;
            }
            Status previousStatus = status;
            status = newStatus;
            foreach (ITrackableEventHandler handler in handlers.ToArray())
            {
                handler.OnTrackableStateChanged(previousStatus, newStatus);
            }
        }
    }

    public class ObjectTargetBehaviour : TrackableBehaviour
    {
        /// <summary>
        /// The length, width and height set.
        /// </summary>
        public Vector3 size;

        public void SetLength(float length)
        {
            size.x = length;
        }

        public void SetWidth(float width)
        {
            size.y = width;
        }

        public void SetHeight(float height)
        {
            size.z = height;
        }
    }

    public abstract class BackgroundPlaneAbstractBehaviour : MonoBehaviour
    {
    }

    public abstract class CloudRecoAbstractBehaviour : MonoBehaviour
    {
    }

    public abstract class CylinderTargetAbstractBehaviour : TrackableBehaviour
    {
    }

    public class TrackerManager
    {
        private readonly ObjectTracker objectTracker = new ObjectTracker();

        /// <summary>
        /// Host: a new device gets a new manager.
        /// </summary>
        public static TrackerManager Instance { get; set; } = new TrackerManager();

        public T GetTracker<T>() where T : class
        {
            return objectTracker as T;
        }
    }

    public class ObjectTracker
    {
        private readonly List<DataSet> dataSets = new List<DataSet>();

        public bool IsActive { get; private set; }

        public bool Start()
        {
            IsActive = true;
            return true;
        }

        public void Stop()
        {
            IsActive = false;
        }

        public DataSet CreateDataSet()
        {
            DataSet dataSet = new DataSet();
            dataSets.Add(dataSet);
            return dataSet;
        }

        /// <summary>
        /// Refused while the tracker runs or when the data set did not load.
        /// </summary>
        public bool ActivateDataSet(DataSet dataSet)
        {
            if (IsActive || dataSet.name == null)
            {
                return false;
            }
            dataSet.isActive = true;
            return true;
        }

        public IEnumerable<DataSet> GetDataSets()
        {
            return dataSets;
        }
    }

    public class DataSet
    {
        private readonly List<Trackable> trackables = new List<Trackable>();

        /// <summary>
        /// Host: the name it loaded, and whether it was activated.
        /// </summary>
        public string name { get; private set; }
        public bool isActive { get; internal set; }

        /// <summary>
        /// Reads QCAR/name.xml under the streaming assets folder: each ObjectTarget's name and
        /// size, three numbers. False when there is no such file.
        /// </summary>
        public bool Load(string name)
        {
            string path = Path.Combine(Application.streamingAssetsPath, "QCAR", name + ".xml");
            if (!File.Exists(path))
            {
                return false;
            }
            foreach (XElement target in XDocument.Load(path).Descendants("ObjectTarget"))
            {
                float[] size = ((string)target.Attribute("size")).Split(' ').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                trackables.Add(new ObjectTarget((string)target.Attribute("name"), new Vector3(size[0], size[1], size[2])));
            }
            this.name = name;
            return true;
        }

        public IEnumerable<Trackable> GetTrackables()
        {
            return trackables;
        }
    }

    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_TRIGGERAUTO,
            FOCUS_MODE_CONTINUOUSAUTO
        }

        /// <summary>
        /// Host: a new device gets a new camera.
        /// </summary>
        public static CameraDevice Instance { get; set; } = new CameraDevice();

        /// <summary>
        /// Host: whether this device's camera accepts continuous autofocus.
        /// </summary>
        public bool acceptsContinuousAutofocus = true;

        public bool isRunning { get; private set; } = true;
        public bool isTorchOn { get; private set; }
        public FocusMode focusMode { get; private set; }

        public bool Start()
        {
            isRunning = true;
            return true;
        }

        public bool Stop()
        {
            isRunning = false;
            return true;
        }

        public bool SetFlashTorchMode(bool on)
        {
            isTorchOn = on;
            return true;
        }

        public bool SetFocusMode(FocusMode mode)
        {
            if (mode == FocusMode.FOCUS_MODE_CONTINUOUSAUTO && !acceptsContinuousAutofocus)
            {
                return false;
            }
            focusMode = mode;
            return true;
        }
    }
}
