/*
 * Wraps a service environment value so that lists show its enum name.
 */
namespace DSATray
{
    public class SourceEnvironment
    {
        public DSACommunicationServiceProxy.SourceEnvironment EnvironmentEnum { get; set; }

        public override string ToString()
        {
            return EnvironmentEnum.ToString();
        }
    }
}
