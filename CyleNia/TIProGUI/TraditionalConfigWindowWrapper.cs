using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The traditional configuration window: every alert and filter the server offers is listed.
    /// </summary>
    public class TraditionalConfigWindowWrapper : ConfigWindowWrapper
    {
        public TraditionalConfigWindowWrapper(ConfigurationType configurationType, IConnectionMaster connectionMaster)
            : base(configurationType, connectionMaster)
        {
        }

        /// <summary>
        /// Makes a traditional wrapper (a ConfigWindowWrapper.Factory).
        /// </summary>
        public static ConfigWindowWrapper Factory(ConfigurationType configurationType, IConnectionMaster connectionMaster)
        {
            return new TraditionalConfigWindowWrapper(configurationType, connectionMaster);
        }

        protected override bool Advanced
        {
            get { return true; }
        }
    }
}
