/*
 * Holds one drawing's name, path, status message and change flag, and notifies listeners only when
 * ProcessingStatus changes.
 */
using System.ComponentModel;

namespace syvavel.Entity
{
    public class DrawingsForProcessing : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        bool processingStatus = false;
        public bool ProcessingStatus
        {
            get => processingStatus;
            set
            {
                // Returning early on an equal value means that setting true twice raises only one
                // notification.
                if (processingStatus == value) return;

                processingStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProcessingStatus)));
            }
        }
        /// <summary>
        /// These auto-properties raise no PropertyChanged when they change.
        /// </summary>
        public string NameDrawing { get; set; }
        public string FullPath { get; set; }
        public string StatusMessage { get; set; }
        public bool IsChanged { get; set; }
    }

    
}
