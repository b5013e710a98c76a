// Stand-in for the data engine server (not available here): keeps the custom methods and the
// experiments with their measurements in one JSON file, and answers the custom-method requests
// by publishing the reply events the view models subscribe to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// Data engine stand-in. Everything is kept in <see cref="FileName"/> in the folder given to the
    /// constructor: loaded on start, saved on each change. Callers get copies, never the stored objects.
    /// Replies are published synchronously on the caller's thread, but for the delete's, which
    /// arrives after the call has returned, as a server's would.
    /// </summary>
    public class DataEngineClient : IDataEngineClient
    {
        /// <summary>
        /// Name of the store file in the store folder.
        /// </summary>
        public const string FileName = "DataEngine.json";

        private readonly IEventAggregator _eventAggregator;
        private readonly string _storeFolder;
        private readonly object _lock = new object();
        private Store _store;

        /// <summary>
        /// Opens the store in <paramref name="storeFolder"/> (created when missing) and loads it.
        /// </summary>
        public DataEngineClient(IEventAggregator eventAggregator, string storeFolder)
        {
            _eventAggregator = eventAggregator;
            _storeFolder = storeFolder;
            StorePath = Path.Combine(storeFolder, FileName);
            _store = LoadStore();
        }

        /// <summary>
        /// Full path of the store file.
        /// </summary>
        public string StorePath { get; }

        /// <summary>
        /// True when the store folder exists (or can be created) and a file can be written in it.
        /// </summary>
        public bool IsServiceRunning()
        {
            try
            {
                Directory.CreateDirectory(_storeFolder);
                string probe = Path.Combine(_storeFolder, "probe-" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Publishes all stored methods as an ICustomMethodQueryEvent.
        /// </summary>
        public void QueryCustomMethods()
        {
            List<CustomMethodData> methods;
            lock (_lock)
            {
                methods = _store.Methods.Select(StoreJson.Clone).ToList();
            }

            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodQueryEvent>>().Publish(new CustomMethodQueryEvent { Methods = methods });
        }

        /// <summary>
        /// Inserts the method, or replaces the one with the same MethodGroupDataId; publishes an
        /// IAddOrUpdateCustomMethodEvent (MethodId = the stored MethodGroupDataId) and then, on
        /// success, a fresh query event.
        /// </summary>
        public void AddOrUpdateCustomMethod(CustomMethodData data)
        {
            CustomMethodData stored = StoreJson.Clone(data);
            bool succeeded = Change(store =>
            {
                int index = store.Methods.FindIndex(m => m.Method.MethodGroupDataId == stored.Method.MethodGroupDataId);
                if (index >= 0)
                {
                    store.Methods[index] = stored;
                }
                else
                {
                    store.Methods.Add(stored);
                }
            });

            PublishAddOrUpdate(succeeded, succeeded ? stored.Method.MethodGroupDataId : Guid.Empty);
            if (succeeded)
            {
                QueryCustomMethods();
            }
        }

        /// <summary>
        /// Deletes the method with data.Method.MethodGroupDataId, then publishes a fresh query event:
        /// posted to the current SynchronizationContext where there is one, so the caller's work
        /// after the call runs first; synchronously where there is none.
        /// </summary>
        public void DeleteCustomMethod(CustomMethodData data)
        {
            Guid id = data.Method.MethodGroupDataId;
            Change(store => store.Methods.RemoveAll(m => m.Method.MethodGroupDataId == id));

            SynchronizationContext context = SynchronizationContext.Current;
            if (context == null)
            {
                QueryCustomMethods();
            }
            else
            {
                context.Post(_ => QueryCustomMethods(), null);
            }
        }

        /// <summary>
        /// A copy of the stored method with this MethodGroupDataId, or null.
        /// </summary>
        public CustomMethodData FindCustomMethod(Guid methodGroupDataId)
        {
            lock (_lock)
            {
                CustomMethodData method = _store.Methods.FirstOrDefault(m => m.Method.MethodGroupDataId == methodGroupDataId);
                return method == null ? null : StoreJson.Clone(method);
            }
        }

        /// <summary>
        /// All experiments, newest first.
        /// </summary>
        public List<Experiment> GetExperiments()
        {
            lock (_lock)
            {
                return _store.Experiments.OrderByDescending(e => e.CreationDate).Select(StoreJson.Clone).ToList();
            }
        }

        /// <summary>
        /// The measurements of an experiment in the order they were measured.
        /// </summary>
        public List<MeasurementTO> GetMeasurements(Guid experimentId)
        {
            lock (_lock)
            {
                return _store.Measurements.Where(m => m.ExperimentId == experimentId).Select(CloneMeasurement).ToList();
            }
        }

        /// <summary>
        /// Stores the experiment when its Id is new, then appends the measurement to it. A standard
        /// whose StandardIndex is already stored in the experiment (a re-collected standard)
        /// replaces the earlier one in place, as the run view replaces its row.
        /// </summary>
        public void AddMeasurement(Experiment experiment, MeasurementTO measurement)
        {
            Experiment storedExperiment = StoreJson.Clone(experiment);
            MeasurementTO storedMeasurement = CloneMeasurement(measurement);
            storedMeasurement.ExperimentId = storedExperiment.Id;

            bool succeeded = Change(store =>
            {
                if (!store.Experiments.Any(e => e.Id == storedExperiment.Id))
                {
                    store.Experiments.Add(storedExperiment);
                }

                int index = storedMeasurement.IsStandard
                    ? store.Measurements.FindIndex(m => m.ExperimentId == storedExperiment.Id
                                                     && m.IsStandard
                                                     && m.StandardIndex == storedMeasurement.StandardIndex)
                    : -1;
                if (index >= 0)
                {
                    store.Measurements[index] = storedMeasurement;
                }
                else
                {
                    store.Measurements.Add(storedMeasurement);
                }
            });

            if (!succeeded)
            {
                throw new IOException("The measurement could not be stored in " + StorePath + ".");
            }
        }

        /// <summary>
        /// Removes the stored measurement with this Id.
        /// </summary>
        public void DeleteMeasurement(Guid measurementId)
        {
            Change(store => store.Measurements.RemoveAll(m => m.Id == measurementId));
        }

        private void PublishAddOrUpdate(bool succeeded, Guid methodId)
        {
            _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>()
                            .Publish(new AddOrUpdateCustomMethodEvent { IsSucceeded = succeeded, MethodId = methodId });
        }

        /// <summary>
        /// Applies a change and saves the store. When saving fails, the store is read back from
        /// the file, so memory and file agree, and false is returned.
        /// </summary>
        private bool Change(Action<Store> change)
        {
            lock (_lock)
            {
                try
                {
                    change(_store);
                    StoreJson.Save(StorePath, _store);
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    _store = LoadStore();
                    return false;
                }
            }
        }

        private Store LoadStore()
        {
            Store store = StoreJson.Load<Store>(StorePath) ?? new Store();
            foreach (MeasurementTO measurement in store.Measurements)
            {
                measurement.QuantResults = StoreJson.ToPlainValues(measurement.QuantResults);
            }

            return store;
        }

        private static MeasurementTO CloneMeasurement(MeasurementTO measurement)
        {
            MeasurementTO copy = StoreJson.Clone(measurement);
            copy.QuantResults = StoreJson.ToPlainValues(copy.QuantResults);
            return copy;
        }

        /// <summary>
        /// Contents of the store file.
        /// </summary>
        private class Store
        {
            public List<CustomMethodData> Methods { get; set; } = new List<CustomMethodData>();

            public List<Experiment> Experiments { get; set; } = new List<Experiment>();

            public List<MeasurementTO> Measurements { get; set; } = new List<MeasurementTO>();
        }
    }
}
