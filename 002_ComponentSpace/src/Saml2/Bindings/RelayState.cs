namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// The RelayState class captures the relay state.
    /// </summary>
    public class RelayState
    {
        private string resourceURL;
        private object additionalState;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayState"/> class.
        /// </summary>
        public RelayState()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayState"/> class.
        /// </summary>
        /// <param name="resourceURL">The resource URL.</param>
        /// <param name="additionalState">The additional state.</param>
        public RelayState(string resourceURL, object additionalState)
        {
            this.resourceURL = resourceURL;
            this.additionalState = additionalState;
        }

        /// <summary>
        /// Gets or sets the resource URL.
        /// </summary>
        /// <value>The resource URL.</value>
        public string ResourceURL
        {
            get { return resourceURL; }
            set { resourceURL = value; }
        }

        /// <summary>
        /// Gets or sets the additional state.
        /// </summary>
        /// <value>The additional state.</value>
        public object AdditionalState
        {
            get { return additionalState; }
            set { additionalState = value; }
        }
    }
}
