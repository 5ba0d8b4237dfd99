namespace DCT
{
    /// <summary>
    /// Work handed to the dispatcher when a background job has finished.
    /// </summary>
    public delegate void DelegateThreadFinished();
}
