/*
 * Pairs a model value with the name shown in lists via ToString.
 */
namespace WpfModBox
{
    public class ChangeModel
    {
        public string Model;
        public string ModelName;
        public override string ToString()
        {
            return ModelName;
        }
    }
}
