using System;
using System.ComponentModel;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A 2D horizon pick file: a compound file with one pick stream per surface type. It is closed
    /// by Dispose and reports changes through PropertyChanged.
    /// </summary>
    public interface IHorizonPickFile2D : IDisposable, INotifyPropertyChanged
    {
    }
}
