/*
 * A name paired with an integer value; the diagnostic view reads Value from its selectors' chosen
 * items.
 */
namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class AV9000Item
    {
        public string Name { get; set; }

        public int Value { get; set; }

        public AV9000Item()
        {
        }

        public AV9000Item(string name, int value)
        {
            Name = name;
            Value = value;
        }
    }
}
