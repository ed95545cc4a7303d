/*
 * Request body carrying a single string in its data property.
 */
namespace DalneVia.Models
{
    public class GenericRequest
    {
        public string data { get; set; }
    }
}
