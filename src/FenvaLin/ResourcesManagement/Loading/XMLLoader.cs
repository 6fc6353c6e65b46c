/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace FenvaLin.ResourcesManagement.Loading
{
    public class XMLLoader
    {
        public XMLLoader()
        {
        }
    }
}
