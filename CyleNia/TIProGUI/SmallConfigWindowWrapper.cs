using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The small configuration window: only the alerts and filters the strategy uses are listed
    /// until the user asks for all of them.
    /// </summary>
    public class SmallConfigWindowWrapper : ConfigWindowWrapper
    {
        public SmallConfigWindowWrapper(ConfigurationType configurationType, IConnectionMaster connectionMaster)
            : base(configurationType, connectionMaster)
        {
        }

        /// <summary>
        /// Makes a small wrapper (a ConfigWindowWrapper.Factory).
        /// </summary>
        public static ConfigWindowWrapper Factory(ConfigurationType configurationType, IConnectionMaster connectionMaster)
        {
            return new SmallConfigWindowWrapper(configurationType, connectionMaster);
        }

        protected override bool Advanced
        {
            get { return false; }
        }
    }
}
