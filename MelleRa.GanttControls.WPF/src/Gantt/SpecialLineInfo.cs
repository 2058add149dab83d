/*
 * Holds the settings for one marker line at a point in time: its brush, tooltip text and whether a
 * title is shown. Each setter raises PropertyChanged with its property name only when the new
 * value differs from the stored one, so bound UI refreshes only on real changes.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    public class SpecialLineInfo : INotifyPropertyChanged
    {

        private bool _showTitle;
        public SpecialLineInfo()
        {
        }

        private string _toolTipText;
        public string ToolTipText
        {
            get { return _toolTipText; }
            set
            {
                // Strings compare by value, so setting the same text again raises nothing.
                if (_toolTipText != value)
                {
                    _toolTipText = value;
                    OnPropertyChanged("ToolTipText");
                }
            }
        }
        private Brush _lineBrush;

        public Brush LineBrush
        {
            get { return _lineBrush; }
            set
            {
                // Brushes are compared by reference, so a different Brush instance with the same
                // colour still counts as a change.
                if (_lineBrush != value)
                {
                    _lineBrush = value;
                    OnPropertyChanged("LineBrush");
                }
            }
        }

        private DateTime _lineDateTime;
        public DateTime LineDateTime
        {
            get
            {
                return _lineDateTime;
            }

            set
            {
                if (_lineDateTime != value)
                {
                    _lineDateTime = value;
                    OnPropertyChanged("LineDateTime");
                }
            }
        }


        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }

            set
            {
                if (_showTitle != value)
                {
                    _showTitle = value;
                    OnPropertyChanged("ShowTitle");
                }
            }
        }

        /// <summary>
        /// When nothing is subscribed, the notification is skipped and no event args are created.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }

}
