/*
 * Code-behind for a time scale header settings panel. The constructor fills the labels with
 * localized text. Once loaded, the panel gathers the check boxes inside chkList and handles their
 * Unchecked events so that at least one of them stays checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Resources;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public partial class GanttTimeScaleHeaderSettingsUI : UserControl
    {
        private List<CheckBox> chkBoxes = new List<CheckBox>();
        private bool ignore = false;

        public GanttTimeScaleHeaderSettingsUI()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(GanttTimeScaleHeaderSettingsUI_Loaded);
            tbTitle.Text = LocalizedStrings.GetLocalizedString("DlgTimeScaleHdrSettings");
            cbAutoHidingText.Content = LocalizedStrings.GetLocalizedString("DlgAutoHdngTimeSclHdrs");
            tbMaxHeadersCount.Text = LocalizedStrings.GetLocalizedString("DlgMaxHdrsCnt");
            tbBotHdrMaxWd.Text = LocalizedStrings.GetLocalizedString("DlgBtmHdrsMaxWd");
            tbTopHdrMinWd.Text = LocalizedStrings.GetLocalizedString("DlgTopHdrsMinWd");
            dftBotHdrWd.Text = LocalizedStrings.GetLocalizedString("DlgDflBtmHdrWd");
            cbSzToFt.Content = LocalizedStrings.GetLocalizedString("DlgSzToFit");
            tbSltHdrs.Text = LocalizedStrings.GetLocalizedString("DlgSltHdrs");
        }

        void GanttTimeScaleHeaderSettingsUI_Loaded(object sender, RoutedEventArgs e)
        {
            // The list filled here after loading is the same one cb_Unchecked counts through.
            Extensions.GetChildren<CheckBox>(chkList, ref chkBoxes, false, true);
            foreach (CheckBox cb in chkBoxes)
            {
                cb.Unchecked += new RoutedEventHandler(cb_Unchecked);
            }
        }

        /// <summary>
        /// If unchecking leaves no box checked, the box just cleared is checked again, so every
        /// header can never be deselected. With one box checked, clearing it re-checks it; with two
        /// checked, clearing one stands. The ignore flag is raised during the re-check so this
        /// handler skips any event that assignment raises.
        /// </summary>
        void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked == false && ignore == false)
            {
                int i = 0;
                foreach (CheckBox cbb in chkBoxes)
                {
                    // Indeterminate (null) boxes don't count as checked.
                    if (cbb.IsChecked.HasValue && cbb.IsChecked.Value == true)
                    {
                        i++;
                    }
                }
                if (i == 0)
                {
                    ignore = true;
                    cb.IsChecked = true;
                    ignore = false;
                }
            }
        }
    }
}
