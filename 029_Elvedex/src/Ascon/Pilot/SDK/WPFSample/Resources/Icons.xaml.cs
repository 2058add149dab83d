/*
 * Resource dictionary that records its most recently constructed instance in a static field. It
 * exposes named image resources as typed properties for code or bindings.
 */
using System.Windows;
using System.Windows.Media;

namespace Ascon.Pilot.SDK.WPFSample.Resources
{
    public partial class Icons : ResourceDictionary
    {
        /// <summary>
        /// Overwritten by every construction, and null until the first instance is created.
        /// </summary>
        public static Icons Instance;
        public Icons()
        {
            Instance = this;
            InitializeComponent();
        }

        /// <summary>
        /// Each getter looks up its key in this dictionary and casts the value to ImageSource. A
        /// missing key yields null, and a value that is not an image throws InvalidCastException.
        /// </summary>
        public ImageSource PluginIcon  { get {  return (ImageSource)this["PluginIcon"]; } }
        public ImageSource CreateIcon  { get {  return (ImageSource)this["CreateIcon"]; } }
        public ImageSource DeleteIcon  { get {  return (ImageSource)this["DeleteIcon"]; } }
        public ImageSource AddIcon     { get {  return (ImageSource)this["AddIcon"]; } }
        public ImageSource RemoveIcon  { get {  return (ImageSource)this["RemoveIcon"]; } }
        public ImageSource EditIcon    { get {  return (ImageSource)this["EditIcon"]; } }
        public ImageSource FileIcon    { get {  return (ImageSource)this["FileIcon"]; } }
        public ImageSource FolderIcon  { get {  return (ImageSource)this["FolderIcon"]; } }
        public ImageSource SaveIcon    { get {  return (ImageSource)this["SaveIcon"]; } }
        /// <summary>
        /// This property reads the "OpenIcon" key, not "OpenFileIcon".
        /// </summary>
        public ImageSource OpenFileIcon{ get {  return (ImageSource)this["OpenIcon"]; } }
    }
}
