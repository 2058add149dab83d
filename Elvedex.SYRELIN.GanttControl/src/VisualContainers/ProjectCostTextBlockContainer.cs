/*
 * A date-line control for project cost labels: assigning a ProjectCostLineEventInfo to DataItem
 * copies its planned and actual cost texts, actual-cost colour, tooltip, Date and finance-read
 * flag into read-only dependency properties. Each property has a public getter and a protected
 * setter that goes through its key, so only this class and its subclasses can change the values.
 * Any other value is stored in DataItem but leaves all six properties as they were.
 */
using System.Windows;
using System.Windows.Media;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    public class ProjectCostTextBlockContainer : DateLineContainer
    {
        public static readonly DependencyProperty InfoProperty;

        public static readonly DependencyPropertyKey InfoPropertyKey;

        /// <summary>
        /// Every key here is paired with the public property taken from it in the static
        /// constructor. A new property needs both fields assigned there, or the field stays null.
        /// </summary>
        public static readonly DependencyPropertyKey CostInfoPropertyKey;
        public static readonly DependencyPropertyKey InfoColorPropertyKey;
        public static readonly DependencyPropertyKey TooltipTextPropertyKey;
        public static readonly DependencyProperty CostInfoProperty;
        public static readonly DependencyProperty InfoColorProperty;
        public static readonly DependencyProperty TooltipTextProperty;

        public static readonly DependencyPropertyKey CanReadFinancePropertyKey;
        public static readonly DependencyProperty CanReadFinanceProperty;

        public ProjectCostTextBlockContainer()
            : base()
        {
        }

        /// <summary>
        /// Holds the planned cost text.
        /// </summary>
        public string Info
        {
            get
            {
                return (string)this.GetValue(ProjectCostTextBlockContainer.InfoProperty);
            }

            protected set
            {
                this.SetValue(ProjectCostTextBlockContainer.InfoPropertyKey, value);
            }
        }

        /// <summary>
        /// Holds the actual cost text, which is set together with Info from the same info object.
        /// </summary>
        public string CostInfo
        {
            get
            {
                return (string)this.GetValue(ProjectCostTextBlockContainer.CostInfoProperty);
            }

            protected set
            {
                this.SetValue(ProjectCostTextBlockContainer.CostInfoPropertyKey, value);
            }
        }

        public string TooltipText
        {
            get
            {
                return (string)this.GetValue(ProjectCostTextBlockContainer.TooltipTextProperty);
            }

            protected set
            {
                this.SetValue(ProjectCostTextBlockContainer.TooltipTextPropertyKey, value);
            }
        }

        /// <summary>
        /// Rebuilt as a new brush from the info's actual-cost colour each time a different info
        /// object is assigned.
        /// </summary>
        public SolidColorBrush InfoColor
        {
            get
            {
                return (SolidColorBrush)this.GetValue(ProjectCostTextBlockContainer.InfoColorProperty);
            }

            protected set
            {
                this.SetValue(ProjectCostTextBlockContainer.InfoColorPropertyKey, value);
            }
        }

        /// <summary>
        /// Copied unchanged from the info object; this class never computes it.
        /// </summary>
        public bool CanReadFinance
        {
            get
            {
                return (bool)this.GetValue(ProjectCostTextBlockContainer.CanReadFinanceProperty);
            }

            protected set
            {
                this.SetValue(ProjectCostTextBlockContainer.CanReadFinancePropertyKey, value);
            }
        }


        public override object DataItem
        {
            get
            {
                return this._data;
            }
            set
            {
                // This is a reference comparison, so assigning the same instance again refreshes
                // nothing, even if its values have changed.
                if (this._data == value)
                    return;

                this._data = value;

                ProjectCostLineEventInfo info = _data as ProjectCostLineEventInfo;

                if (info == null)
                {
                    return;
                }
                Info = info.TextPlannedCost;
                CostInfo = info.TextActualCost;
                // TextActualCostColor must be a Color for this constructor, and a new brush is
                // made on each assignment rather than reused.
                InfoColor = new SolidColorBrush(info.TextActualCostColor);
                TooltipText = info.TooltipText;
                Date = info.Date;
                CanReadFinance = info.CanReadFinance;
            }
        }

        static ProjectCostTextBlockContainer()
        {
            // Each key is registered first and its public DependencyProperty is read from it. The
            // name "Info" can repeat across the container classes because each registration has a
            // different owner type.
            ProjectCostTextBlockContainer.InfoPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("Info", typeof(string), typeof(ProjectCostTextBlockContainer), null);
            ProjectCostTextBlockContainer.InfoProperty = ProjectCostTextBlockContainer.InfoPropertyKey.DependencyProperty;

            ProjectCostTextBlockContainer.CostInfoPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("CostInfo", typeof(string), typeof(ProjectCostTextBlockContainer), null);
            ProjectCostTextBlockContainer.CostInfoProperty = ProjectCostTextBlockContainer.CostInfoPropertyKey.DependencyProperty;

            ProjectCostTextBlockContainer.InfoColorPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("InfoColor", typeof(SolidColorBrush), typeof(ProjectCostTextBlockContainer), null);
            ProjectCostTextBlockContainer.InfoColorProperty = ProjectCostTextBlockContainer.InfoColorPropertyKey.DependencyProperty;

            ProjectCostTextBlockContainer.TooltipTextPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("TooltipText", typeof(string), typeof(ProjectCostTextBlockContainer), null);
            ProjectCostTextBlockContainer.TooltipTextProperty = ProjectCostTextBlockContainer.TooltipTextPropertyKey.DependencyProperty;
			ProjectCostTextBlockContainer.CanReadFinancePropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("CanReadFinance", typeof(bool), typeof(ProjectCostTextBlockContainer), null);
			ProjectCostTextBlockContainer.CanReadFinanceProperty = ProjectCostTextBlockContainer.CanReadFinancePropertyKey.DependencyProperty;
		}
    }
}
