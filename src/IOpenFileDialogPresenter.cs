/*
 * Abstracts file dialogs: open returns a collection of chosen paths, save returns one path, each
 * with a caller-given filter and title.
 */
using System.Collections.Generic;

namespace MasterModbus.Application
{
    public interface IOpenFileDialogPresenter
    {
        IReadOnlyCollection<string> ShowOpenFileDialog(string initialDirectoryPath, string filter, string dialogBoxTitle);
        string ShowSaveFileDialog(string filter, string dialogBoxTitle);
    }
}
