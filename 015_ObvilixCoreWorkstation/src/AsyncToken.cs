namespace Obvilix.CoreWorkstation
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using Obvilix.Console.Common;

    /// <summary>
    ///   An opaque token for tracking asynchronous operations across multiple method invocations
    /// </summary>
    [DataContract(Namespace = WorkstationServiceConstants.ServiceNamespace)]
    public sealed class AsyncToken : UniqueId
    {
        #region Constants

        private const string OperationDataElementName = "_token";

        #endregion

        #region Properties

        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        ///   Gets the Id for this AsyncToken; tokens with the same id are considered to be Identical, even if they have different names
        /// </summary>
        public Guid UniqueId
        {
            get
            {
                return Id;
            }
        }

        #endregion

        #region Constructors and Destructors

        private AsyncToken()
        {
        }

        private AsyncToken(Guid id)
            : base(id)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Parses a string into an <see cref="AsyncToken" />
        /// </summary>
        /// <param name="tokenString"> A string, as returned from <see cref="ToString" /> </param>
        /// <returns> An AsyncToken corresponding to the input string </returns>
        public static AsyncToken Parse(string tokenString)
        {
            if (tokenString == null)
            {
                throw new ArgumentNullException("tokenString");
            }

            if (!tokenString.Contains('/'))
            {
                string msg = string.Format("Invalid AsyncToken string {0}", tokenString);
                throw new ArgumentException(msg);
            }

            string[] tokens = tokenString.Split('/');

            var id = new Guid(tokens[0]);

            return new AsyncToken(id) { Name = tokens[1] };
        }

        /// <summary>
        ///   Creates an AsyncToken
        /// </summary>
        /// <param name="tokenName"> a name for this token </param>
        /// <returns> </returns>
        public static AsyncToken Create(string tokenName)
        {
            if (tokenName == null)
            {
                throw new ArgumentNullException("tokenName");
            }

            if (tokenName == string.Empty)
            {
                throw new ArgumentException("tokenName cannot be empty");
            }

            return new AsyncToken { Name = tokenName };
        }

        /// <summary>
        /// Extracts an AsyncToken from an OperationData object that was previously marshalled with AsyncToken.AppendToken()
        /// </summary>
        /// <param name="data"> </param>
        /// <returns> </returns>
        /// <remarks>
        /// This could possible had been accomplished with an explicit cast from OperationData to AsyncToken instead of a static Create method.
        /// </remarks>
        public static AsyncToken Create(OperationData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (!data.HasData(OperationDataElementName))
            {
                throw new ArgumentException(
                    "data does not contain token information.  Was it creatd with AsyncToken.AppendToken()?");
            }

            string tokenInfo = data[OperationDataElementName];

            return Parse(tokenInfo);
        }

        /// <summary>
        /// Adds this AsyncToken to an existing OperationData object
        /// </summary>
        /// <param name="data"> </param>
        public void AppendToken(OperationData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            data[OperationDataElementName] = ToString();
        }

        public override string ToString()
        {
            return base.ToString() + "/" + Name;
        } 

        #endregion
    }
}
