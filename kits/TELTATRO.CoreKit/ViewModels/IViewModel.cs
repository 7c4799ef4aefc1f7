using System.ComponentModel;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A view model in a tree of view models; a child without its own operation manager or
    /// changes tracker uses its parent's.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
        IViewModel ParentModel { get; }

        OperationManager OperationManager { get; }

        ViewModelChangesTracker ChangesTracker { get; }
    }
}
