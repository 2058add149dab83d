/*
 * Exposes one task stored as an XML element as typed properties that raise change notifications.
 * The child element name for each field comes from an XElementSubElementNames instance. Getters
 * read through XElementWrapper's typed helpers, which return defaults when a child element is
 * absent. Each setter writes only when the value differs or the child element does not yet exist,
 * then raises PropertyChanged and sets IsDirty. Setting Effort also sets Duration.
 */
using System.Xml;
using System.Xml.Linq;
using MelleRa.ProjectModel;

namespace MelleRa.ProjectModel
{
  /// <summary>
  /// Every read and write goes straight to the wrapped element, so changes land at once in whatever
  /// XDocument contains that element.
  /// </summary>
  public class XElementTask : XElementWrapper
  {
    public XElementTask(XElement element, XElementSubElementNames names, 
      XNamespace ns, XDocument doc)
      : base(element, ns, doc)
    {
      this.SubElemNames = names;
      // A newly wrapped task starts clean. Only setters that actually write mark it dirty, and
      // nothing in this class resets the flag.
      this.IsDirty = false;
    }

    public XElementSubElementNames SubElemNames { get; private set; }

    public bool IsDirty { get; set; }

    public int ID
    {
      get
      {
        // A missing ID reads as 0. Stored text is parsed as a double and floored, so "7.9" reads
        // as 7.
        return this.GetIntDescendantValue(this.SubElemNames.IDField, 0);
      }
      set
      {
        // The missing-element check means the first assignment creates the child even when the
        // value equals the default. For example, setting ID to 0 on a task with no ID element
        // still writes the element.
        if (this.ID != value || this.XElement.Element(this.Namespace + 
          this.SubElemNames.IDField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.IDField, value);
          this.OnPropertyChanged("ID");
          this.IsDirty = true;
        }
      }
    }

    public string TaskName
    {
      get
      {
        return this.GetDescendantValue(this.SubElemNames.TaskNameField);
      }
      set
      {
        // Assigning null removes the child element, because SetElementValue removes on null; the
        // getter then returns an empty string.
        if (this.TaskName != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.TaskNameField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.TaskNameField, value);
          this.OnPropertyChanged("TaskName");
          this.IsDirty = true;
        }
      }
    }

    public virtual int IndentLevel
    {
      get
      {
        return this.GetIntDescendantValue(
          this.SubElemNames.IndentLevelField, 0);
      }
      set
      {
        if (this.IndentLevel != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.IndentLevelField) == null)
        {
          this.XElement.SetElementValue(
            this.Namespace + this.SubElemNames.IndentLevelField, value);
          this.OnPropertyChanged("IndentLevel");
          this.IsDirty = true;
        }
      }
    }

    public virtual ProjectTaskType Type
    {
      get
      {
        // The type is stored as the enum's integer value, so a missing element reads as the
        // ProjectTaskType value 0.
        return (ProjectTaskType)this.GetIntDescendantValue(
          this.SubElemNames.TypeField, 0);
      }
      set
      {
        if (this.Type != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.TypeField) == null)
        {
          this.XElement.SetElementValue(
            this.Namespace + this.SubElemNames.TypeField, (int)value);
          this.OnPropertyChanged("Type");
          this.IsDirty = true;
        }
      }
    }

    public virtual System.DateTime StartDate
    {
      get
      {
        // With no start element, the getter returns the current time, so two reads can differ.
        return this.GetDateDescendantValue(this.SubElemNames.StartDateField);
      }
      set
      {
        if (StartDate != value || XElement.Element(this.Namespace + 
          SubElemNames.StartDateField) == null)
        {
          // Unspecified mode writes the date without a time-zone offset.
          string s = XmlConvert.ToString(value,
            XmlDateTimeSerializationMode.Unspecified);
          XElement.SetElementValue(Namespace + 
            SubElemNames.StartDateField, s);
          OnPropertyChanged("StartDate");
          IsDirty = true;
        }
      }
    }

    public virtual string PredecessorIndices
    {
      get
      {
        return this.GetDescendantValue(
          this.SubElemNames.PredecessorIndicesField);
      }
      set
      {
        if (this.PredecessorIndices != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.PredecessorIndicesField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.PredecessorIndicesField, value);
          this.OnPropertyChanged("PredecessorIndices");
          this.IsDirty = true;
        }
      }
    }

    public virtual System.DateTime EndDate
    {
      get
      {
        return this.GetDateDescendantValue(this.SubElemNames.EndDateField);
      }
      set
      {
        if (this.EndDate != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.EndDateField) == null)
        {
          // Unlike StartDate, the DateTime is passed to SetElementValue without formatting, so
          // LINQ to XML chooses its text form.
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.EndDateField, value);
          this.OnPropertyChanged("EndDate");
          this.IsDirty = true;
        }
      }
    }

    public virtual System.TimeSpan Effort
    {
      get
      {
        // A missing or zero stored effort falls back to Duration, so a task that has only a
        // duration reports that duration as its effort.
        System.TimeSpan ts = this.GetTimeSpanDescendantValue(
          this.SubElemNames.EffortField);
        if (ts == System.TimeSpan.Zero)
          return this.Duration;
        else
          return ts;
      }
      set
      {
        // This compares against the raw stored effort rather than the Effort getter. As a result,
        // a missing or zero effort is still written even when the new value equals the Duration
        // fallback.
        if (this.XElement.Element(this.Namespace
          + this.SubElemNames.EffortField) == null ||
          this.GetTimeSpanDescendantValue(this.SubElemNames.EffortField) != value)
        {
          // Produces text such as "PT26H30M0S", which the TimeSpan reader parses back. A negative
          // value writes empty text.
          string s = Utils.ToString(value);
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.EffortField, s);
          this.OnPropertyChanged("Effort");
          this.IsDirty = true;
        }
        // This runs on every assignment, even when effort is unchanged, keeping Duration equal to
        // the last effort set. Duration's own check avoids writing the same value twice.
        this.Duration = value;
      }
    }

    /// <summary>
    /// Returns the stored effort without the Duration fallback, or TimeSpan.Zero when no effort
    /// element exists.
    /// </summary>
    protected System.TimeSpan GetEffortInSource()
    {
      return this.GetTimeSpanDescendantValue(
        this.SubElemNames.EffortField);
    }

    public System.TimeSpan Duration
    {
      get
      {
        return this.GetTimeSpanDescendantValue(
          this.SubElemNames.DurationField);
      }
      set
      {
        if (this.Duration != value || this.XElement.Element(this.Namespace + 
          this.SubElemNames.DurationField) == null)
        {
          string s = Utils.ToString(value);
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.DurationField, s);
          this.OnPropertyChanged("Duration");
          this.IsDirty = true;
        }
      }
    }

    public virtual System.DateTime PreferredStartTime
    {
      get
      {
        return this.GetDateDescendantValue(
          this.SubElemNames.PreferredStartTimeField);
      }
      set
      {
        if (this.PreferredStartTime != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.PreferredStartTimeField) == null)
        {
          string s = XmlConvert.ToString(value,
            XmlDateTimeSerializationMode.Unspecified);
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.PreferredStartTimeField, s);
          this.OnPropertyChanged("PreferredStartTime");
          this.IsDirty = true;
        }
      }
    }

    public double ProgressPercent
    {
      get
      {
        // Missing progress reads as 0.
        return this.GetDoubleDescendantValue(
          this.SubElemNames.ProgressPercentField, 0);
      }
      set
      {
        if (this.ProgressPercent != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.ProgressPercentField) == null)
        {
          this.XElement.SetElementValue(
            this.Namespace + this.SubElemNames.ProgressPercentField, value);
          this.OnPropertyChanged("ProgressPercent");
          this.IsDirty = true;
        }
      }
    }

    public virtual string AssignedResources
    {
      get
      {
        return this.GetDescendantValue(this.SubElemNames.AssignedResourcesField);
      }
      set
      {
        if (this.AssignedResources != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.AssignedResourcesField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.AssignedResourcesField, value);
          this.OnPropertyChanged("AssignedResources");
          this.IsDirty = true;
        }
      }
    }

    public string Description
    {
      get
      {
        return this.GetDescendantValue(this.SubElemNames.DescriptionField);
      }
      set
      {
        if (Description != value || XElement.Element(this.Namespace + 
          this.SubElemNames.DescriptionField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.DescriptionField, value);
          this.OnPropertyChanged("Description");
          this.IsDirty = true;
        }
      }
    }

    public virtual int SortOrder
    {
      get
      {
        // Floored like ID; a missing element reads as 0.
        return this.GetIntDescendantValue(
          this.SubElemNames.SortOrderField, 0);
      }
      set
      {
        if (this.SortOrder != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.SortOrderField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.SortOrderField, value);
          this.OnPropertyChanged("SortOrder");
          this.IsDirty = true;
        }
      }
    }

    public virtual string WBS
    {
      get
      {
        return this.GetDescendantValue(
          this.SubElemNames.WBSField);
      }
      set
      {
        if (this.WBS != value || this.XElement.Element(
          this.Namespace + this.SubElemNames.WBSField) == null)
        {
          this.XElement.SetElementValue(this.Namespace + 
            this.SubElemNames.WBSField, value);
          this.OnPropertyChanged("WBS");
          this.IsDirty = true;
        }
      }
    }
  }

  /// <summary>
  /// Holds the local names of the task's child elements, which are combined with the wrapper's
  /// namespace. A null name makes the matching getter return its default without touching the XML;
  /// for strings that default is null.
  /// </summary>
  public class XElementSubElementNames
  {
      public string IDField { get; set; }
      public string TaskNameField { get; set; }
      public string IndentLevelField { get; set; }
      public string StartDateField { get; set; }
      public string PredecessorIndicesField { get; set; }
      public string EndDateField { get; set; }
      public string EffortField { get; set; }
      public string DurationField { get; set; }
      public string PreferredStartTimeField { get; set; }
      public string ProgressPercentField { get; set; }
      public string AssignedResourcesField { get; set; }
      public string DescriptionField { get; set; }
      public string SortOrderField { get; set; }
      public string TypeField { get; set; }
      public string WBSField { get; set; }
  }
}
