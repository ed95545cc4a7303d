/*
 * Contract for objects exposing a parameterless, void MainInit method.
 */
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace CyleNia.Extensions
{
    public interface IMainInit
    {
        void MainInit();
    }
}
