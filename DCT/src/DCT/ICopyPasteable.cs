namespace DCT
{
    /// <summary>
    /// A view whose items the main window copies, pastes and undoes: copy writes the selected
    /// items to a file and gives its path, paste takes such a file.
    /// </summary>
    public interface ICopyPasteable
    {
        string CopySelectedItems();

        void PasteItems(string filePath);

        bool PasteCanExecute();

        void UndoExecute();

        bool UndoCanExecute();
    }
}
