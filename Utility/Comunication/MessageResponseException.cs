namespace Utility.Comunication
{
    public class MessageResponseException
    {
        /// <summary>
        /// XmlSerializer requires a parameterless constructor.
        /// </summary>
        public MessageResponseException()
        {
        }

        /// <summary>
        /// With only a description, Kind is ERROR, and HasErrors then reports true.
        /// </summary>
        public MessageResponseException(string description)
            : this(description, ResponseKind.ERROR)
        {
        }

        public MessageResponseException(string description, ResponseKind kind)
        {
            Description = description;
            Kind = kind;
        }

        public string Description { get; set; }
        public ResponseKind Kind { get; set; }
    }
}
