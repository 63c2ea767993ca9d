// Stand-in for PELNOVAN.Tools (another PELNOVAN library, not available here).
namespace PELNOVAN.Tools
{
    public class UnhandledEnumValueException : Exception
    {
        public UnhandledEnumValueException(Enum value) : base($"Unhandled enum value {value.GetType().Name}.{value}.")
        {
        }
    }
}
