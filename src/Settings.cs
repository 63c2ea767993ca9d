/*
 * Holds one option, DisableNdm, which is false unless the one-argument constructor sets it.
 */
namespace PELNOVAN.Data.Dbo
{
    public class Settings
    {
        public Settings() { }

        public Settings(bool disableNdm) => DisableNdm = disableNdm;

        public bool DisableNdm { get; }
    }
}
