using System.Collections.Generic;
using System.Linq;

namespace Utility.Comunication
{
    /// <summary>
    /// The answer of a service or local store: its Result and what went wrong.
    /// </summary>
    public class MessageResponse<T>
    {
        public MessageResponse()
        {
            Exceptions = new List<MessageResponseException>();
        }

        public T Result { get; set; }
        public List<MessageResponseException> Exceptions { get; set; }

        public bool HasErrors()
        {
            return Exceptions.Any(c => c.Kind == ResponseKind.ERROR);
        }
    }
}
