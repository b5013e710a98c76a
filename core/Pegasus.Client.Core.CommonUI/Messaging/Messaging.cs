using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Prism.Events;
using SecurityInterfaces;

namespace Pegasus.Client.Core.Messaging
{
    /// <summary>
    /// Client of the data engine. Custom-method requests are answered by events
    /// (ICustomMethodQueryEvent, IAddOrUpdateCustomMethodEvent); experiments are read directly.
    /// </summary>
    public interface IDataEngineClient
    {
        /// <summary>
        /// Whether the data service answers.
        /// </summary>
        bool IsServiceRunning();

        void QueryCustomMethods();

        void AddOrUpdateCustomMethod(CustomMethodData data);

        void DeleteCustomMethod(CustomMethodData data);

        List<Experiment> GetExperiments();

        List<MeasurementTO> GetMeasurements(Guid experimentId);

        /// <summary>
        /// Stores a finished measurement as part of an experiment, storing the experiment first
        /// when it is new.
        /// </summary>
        void AddMeasurement(Experiment experiment, MeasurementTO measurement);

        /// <summary>
        /// Removes a stored measurement from its experiment.
        /// </summary>
        void DeleteMeasurement(Guid measurementId);
    }

    /// <summary>
    /// Client of the measure engine that drives the spectrophotometer. Each finished measurement is
    /// published as a MeasurementReceivedEvent.
    /// </summary>
    public interface IMeasureEngineClient
    {
        void StartCustomMethodBlankMeasurement(MeasurementLocation location, int pathLength, int startWavelength, int endWavelength, bool isStandardCurveMethod);

        void StartCustomMethodSampleMeasurement(CustomMethodSettings settings, string sampleName);

        /// <summary>
        /// Ends the run: its measurements form one experiment, from its first measurement to here.
        /// </summary>
        void EndRun();
    }

    /// <summary>
    /// Client of the signature engine. Each request is answered by its event.
    /// </summary>
    public interface ISignatureEngineClient
    {
        /// <summary>Answered by ICustomMethodSignedEvent.</summary>
        void SignCustomMethod(Guid methodId, string signer, string reason);

        /// <summary>Answered by ICustomMethodVerifiedEvent.</summary>
        void VerifyCustomMethod(Guid methodId);

        /// <summary>Checks the signature a .method file carries; answered by IImportingCustomMethodVerifiedEvent.</summary>
        void VerifyImportingCustomMethod(CustomMethodData method, string signature);

        /// <summary>Stores the signatures an imported file carried under the saved method.</summary>
        void ImportCustomMethodSignature(Guid methodId, string username, string reason, bool isMethodNameUpdated, List<SignatureEntry> signatures);
    }

    /// <summary>
    /// A finished measurement from the measure engine.
    /// </summary>
    public class MeasurementReceivedEvent : PubSubEvent<MeasurementTO>
    {
    }

    /// <summary>
    /// All stored custom methods.
    /// </summary>
    public interface ICustomMethodQueryEvent
    {
        IEnumerable<CustomMethodData> Methods { get; }
    }

    /// <summary>
    /// Reply to AddOrUpdateCustomMethod.
    /// </summary>
    public interface IAddOrUpdateCustomMethodEvent
    {
        bool IsSucceeded { get; }

        Guid MethodId { get; }
    }

    /// <summary>
    /// Reply to VerifyImportingCustomMethod.
    /// </summary>
    public interface IImportingCustomMethodVerifiedEvent
    {
        bool IsSucceeded { get; }
    }

    /// <summary>
    /// A verification reply that carries the verified signatures.
    /// </summary>
    public interface IVerifiedEvent
    {
        ElectronicSignature ElectronicSignature { get; }
    }

    /// <summary>
    /// Reply to VerifyCustomMethod.
    /// </summary>
    public interface ICustomMethodVerifiedEvent : IVerifiedEvent
    {
        bool IsSucceeded { get; }
    }

    /// <summary>
    /// Reply to SignCustomMethod.
    /// </summary>
    public interface ICustomMethodSignedEvent
    {
        bool IsSucceeded { get; }

        string Reason { get; }

        List<SignatureEntry> Signatures { get; }

        byte[] Signature { get; }
    }
}
