/*
 * Serializable payload for operations and events: a named bag of string pairs, or else a fault. A
 * fault is built from an Exception, takes the reserved name "_fault" and keeps an ExceptionDetail.
 * The data accessors then throw and FaultDetails becomes readable. Inner data is either a supplied
 * OperationData or, for a fault, a new fault wrapping the exception's InnerException. Callers
 * check IsFault and HasInnerData before reading FaultDetails or InnerData, which throw otherwise.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace="http://www.vendor.example")]
    public sealed class OperationData
    {
        /// <summary>
        /// Reserved name that marks a fault.
        /// </summary>
        private const string FaultDataName = "_fault";

        /// <summary>
        /// These fields are private but marked DataMember, so DataContract serialization carries
        /// them even though they have no public setters.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> m_data;
        [DataMember]
        private OperationData m_InnerData;
        [DataMember]
        private ExceptionDetail m_FaultDetails;

        public ExceptionDetail FaultDetails
        {
            get
            {
                if (IsFault) return m_FaultDetails;
                throw new InvalidOperationException("OperationData is not a fault.  Please use IsFault before using this property");
            }
        }

        [DataMember]
        public string Name { get; private set; }

        public OperationData InnerData
        {

            get
            {
                if (HasInnerData)
                {
                    // For a fault, the inner data is rebuilt from the exception's InnerException
                    // on every read, so two reads return different objects.
                    if (IsFault) return new OperationData( this.FaultDetails.InnerException );
                    return m_InnerData;

                }
                throw new InvalidOperationException("No inner data found.  You must call HasInnerData before using this property");
            }
        }

        /// <summary>
        /// Determines if this <see cref="OperationData"/> has inner data.  This can happen if the data is a fault, with the exception's InnerException, or through the
        /// <see cref="OperationData.InnerData"/> property
        /// </summary>
        public bool HasInnerData
        {
            // FaultDetails is read only after IsFault is true, so the && keeps this getter from
            // throwing.
            get { return (IsFault && this.FaultDetails.InnerException != null) || m_InnerData != null; }
        }

        /// <summary>
        /// Requiring non-null details as well as the name means OperationData("_fault") built by
        /// the public constructor is still ordinary data.
        /// </summary>
        public bool IsFault { get { return Name == FaultDataName && m_FaultDetails != null; } }

        public OperationData()
        {
            m_data = new Dictionary<string, string>();
            // Of the public constructors, only this one leaves Name empty; the named constructors
            // reject an empty name.
            Name = String.Empty;
        }

        public OperationData(string name)
            : this()
        {
            if (name == null) throw new ArgumentNullException("name");
            if (name == String.Empty) throw new ArgumentException("OperationData name cannot be empty");
            Name = name;
        }

        public OperationData(string name, OperationData innerData)
            : this(name)
        {
            if (innerData == null) throw new ArgumentNullException("innerData");
            // innerData is kept by reference, so later changes to it show through InnerData.
            m_InnerData = innerData;
        }


        /// <summary>
        /// Chains through the name constructor with "_fault", so m_data is still created but cannot
        /// be reached while IsFault is true.
        /// </summary>
        private OperationData(ExceptionDetail exceptionDetail)
            : this(FaultDataName)
        {
            m_FaultDetails = exceptionDetail;
        }

        /// <summary>
        /// Turns the exception into an ExceptionDetail, the serializable form, which makes this
        /// instance a fault.
        /// </summary>
        public OperationData(Exception ex)
            :this(new ExceptionDetail(ex))
        {}
 
        /// <summary>
        /// Reading a missing key throws KeyNotFoundException from the dictionary, so check HasData
        /// first; setting an existing key overwrites it.
        /// </summary>
        public string this[string index]
        {
            get
            {
                if( this.IsFault) throw new InvalidOperationException("Cannot access data for a fault.  Check FaultDetails for more information");
                return m_data[index];
            }
            set
            {
                if (this.IsFault) throw new InvalidOperationException("Cannot access data for a fault.  Check FaultDetails for more information");
                m_data[index] = value;
            }
        }

        public ReadOnlyCollection<KeyValuePair<string, string>> ReadData()
        {
            if (IsFault) throw new InvalidOperationException("Cannot access data for a fault.  Please use IsFault and check FaultDetails instead.");

            // ToList copies the pairs, so the result is a snapshot that later indexer writes do
            // not change.
            return new ReadOnlyCollection<KeyValuePair<string, string>>(m_data.ToList());
        }

        public bool HasData(string index)
        {
            if (IsFault) throw new InvalidOperationException("Cannot access data for a fault.  Please use IsFault and check FaultDetails instead.");
            
            return m_data.ContainsKey(index);
        }

        public override string ToString()
        {
            if (this.IsFault)
            {
                // A fault prints as its name followed by the ExceptionDetail text in brackets.
                string faultDataString = String.Format("{0}[{1}]", this.Name, this.FaultDetails); 
                return faultDataString;
            }
            else
            {
                // With pairs a=1 and b=2 under name "Copy" this yields "Copy[a=1,b=2]", in
                // dictionary order; inner data is not printed.
                IEnumerable<string> pairs = m_data.Select(pair => pair.Key + "=" + pair.Value);
                string pairString = String.Join(",", pairs.ToArray());
                string operationDataString = String.Format("{0}[{1}]", this.Name, pairString); 
                return operationDataString;
            }
        }
    }
}
