/*
 * Shows a WPF DataGrid whose columns are built by reflection from the item type's properties, with
 * a filter popup in the column headers and row filtering that combines one predicate per property.
 * Setting ItemsSource or ItemsViewSource finds the item type and stores it in UsingType. Changing
 * UsingType, ShowColumns, FiltredColumns or CustomColumns runs GenerateColumns, which rebuilds the
 * generated columns through GenerateDataGridColumn, SetBindingForColumn and FinalAddColumn.
 * FilterCommand opens a type-specific popup whose apply action writes into AllFilters and
 * refreshes the view, so OnFilter runs again on every row. AllFilters is keyed by
 * PropertyDescriptor and is shared by the popups, the header styles and OnFilter.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Elvedex.Common.Controls.FilteredDataGrid.Filter;
using Elvedex.Common.WpfTools.Attributes;
using Elvedex.Common.WpfTools.Bindings;
using Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions;
using System.Linq;
using IItemFilter = Elvedex.Common.Controls.FilteredDataGrid.Filter.IItemFilter;

#endregion

namespace Elvedex.Common.Controls.FilteredDataGrid {
    /// <summary>
    /// The base AutoGenerateColumns is switched off in the constructor. Column generation here is
    /// driven only by the AutoGenerate property and the callbacks below.
    /// </summary>
    public class FilteredDataGrid : DataGrid {
        #region static

        /// <summary>
        /// Both commands are bound at class level in the static constructor. The handlers cast the
        /// command's OriginalSource to a button and look for a template part named "POPUP", so the
        /// command must be raised from such a button.
        /// </summary>
        public static readonly RoutedCommand ColumnsSettingCommand = new RoutedCommand( "Настроить отображение столбцов", typeof( FilteredDataGrid ) );
        public static readonly RoutedCommand FilterCommand = new RoutedCommand( "Произвести фильтрацию", typeof( FilteredDataGrid ) );

        /// <summary>
        /// Holds the item type whose properties become columns. OnItemsSourceChanged sets it from
        /// the bound collection, and any change regenerates the columns.
        /// </summary>
        public static readonly DependencyProperty UsingTypeProperty = DependencyProperty.Register( "UsingType", typeof( Type ),
                                                                                                    typeof( FilteredDataGrid ),
                                                                                                    new PropertyMetadata( null, OnUsingTypeChange ) );

        /// <summary>
        /// A list of property names separated by commas or spaces, which sets the order of the
        /// generated columns. Null or whitespace means every eligible property is shown. For
        /// example, "Name, Price" splits into "Name", "" and "Price"; the empty entry matches no
        /// property and is dropped.
        /// </summary>
        public static readonly DependencyProperty ShowColumnsProperty = DependencyProperty.Register( "ShowColumns", 
                                                                                                     typeof( string ), 
                                                                                                     typeof( FilteredDataGrid ),
                                                                                                     new PropertyMetadata( null, OnShowColumnsChange ) );

        /// <summary>
        /// Uses the same separators as ShowColumns and names the properties whose generated columns
        /// get a filter header. It shares the ShowColumns callback, so changing it also rebuilds
        /// the columns.
        /// </summary>
        public static readonly DependencyProperty FiltredColumnsProperty = DependencyProperty.Register( "FiltredColumns", typeof( string ),
                                                                                                        typeof( FilteredDataGrid ),
                                                                                                        new PropertyMetadata( null, OnShowColumnsChange ) );

        /// <summary>
        /// When false, GenerateColumns returns at once and leaves every existing column in place,
        /// including columns generated earlier.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateProperty = DependencyProperty.Register( "AutoGenerate", typeof( bool ),
                                                                                                      typeof( FilteredDataGrid ),
                                                                                                      new PropertyMetadata( true ) );

        public static readonly DependencyProperty                                     AllowUserSettingColumnsProperty = DependencyProperty.Register( "AllowUserSettingColumns", typeof( bool ), typeof( FilteredDataGrid ), new PropertyMetadata( true ) );
        /// <summary>
        /// Accepts a CollectionViewSource or a plain source, which is wrapped in a new
        /// CollectionViewSource. Either way, the wrapper's view becomes ItemsSource and filtering
        /// runs through the wrapper's Filter event.
        /// </summary>
        public static readonly DependencyProperty                                     ItemsViewSourceProperty = DependencyProperty.Register( "ItemsViewSource", typeof( object ), typeof( FilteredDataGrid ), new PropertyMetadata( null, OnItemsViewSourceChange ), OnValidateItemsViewSource );
        /// <summary>
        /// Marks the columns that GenerateColumns created. Regeneration removes only columns with
        /// this flag, so columns declared by hand survive a rebuild.
        /// </summary>
        public static readonly DependencyProperty                                     IsGeneratedProperty = DependencyProperty.RegisterAttached( "IsGenerated", typeof( bool ), typeof( FilteredDataGrid ), new PropertyMetadata( false ) );
        public static readonly DependencyProperty                                     IsFiltredProperty = DependencyProperty.RegisterAttached( "IsFiltred", typeof( bool ), typeof( FilteredDataGrid ), new PropertyMetadata( false ) );
        public static readonly DependencyProperty                                     IsFiltringProperty = DependencyProperty.RegisterAttached( "IsFiltring", typeof( bool ), typeof( FilteredDataGrid ), new PropertyMetadata( false ) );
        /// <summary>
        /// When it holds at least one entry, it replaces ShowColumns and FiltredColumns as the
        /// source of generated columns. Each entry then also supplies its own header, width, format
        /// and filter flag.
        /// </summary>
        public static readonly DependencyProperty                                     CustomColumnsProperty = DependencyProperty.Register( "CustomColumns", typeof( FilterColumnsCollection ), typeof( FilteredDataGrid ), new PropertyMetadata( null, OnShowColumnsChange ) );
        /// <summary>
        /// This is the CurrentCell value read in the constructor, before any column exists.
        /// GenerateColumns restores it so the current cell does not keep pointing at a column that
        /// was just removed.
        /// </summary>
        private readonly DataGridCellInfo                                             _unsetCellInfo;
        /// <summary>
        /// Set only through ItemsViewSource. OnItemsSourceChanged compares against it to decide
        /// whether filtering already runs through the wrapper's Filter event or must be installed
        /// on Items.Filter.
        /// </summary>
        private CollectionViewSource _innerViewSource;

        /// <summary>
        /// Runs once per type. Overriding the default style key lets the theme template for this
        /// class apply. Registering class command bindings means every instance handles both
        /// commands without per-instance bindings.
        /// </summary>
        static FilteredDataGrid() {
            Type type = typeof( FilteredDataGrid );

            DefaultStyleKeyProperty.OverrideMetadata( type, new FrameworkPropertyMetadata( type ) );

            CommandManager.RegisterClassCommandBinding( type, new CommandBinding( ColumnsSettingCommand, OnColumnsSetting ) );
            CommandManager.RegisterClassCommandBinding( type, new CommandBinding( FilterCommand, OnCallFilter ) );
        }

        public FilteredDataGrid()
        {
            AutoGenerateColumns = false;
            // Created here because the property callbacks, OnFilter and the popups all read
            // AllFilters and expect it to be non-null.
            AllFilters = new Dictionary< PropertyDescriptor, IItemFilter >();
            _unsetCellInfo = CurrentCell;
        }

        public FilterColumnsCollection CustomColumns {
            get { return ( FilterColumnsCollection ) GetValue( CustomColumnsProperty ); }
            set { SetValue( CustomColumnsProperty, value ); }
        }

        public bool AutoGenerate {
            get { return ( bool ) GetValue( AutoGenerateProperty ); }
            set { SetValue( AutoGenerateProperty, value ); }
        }

        public object ItemsViewSource {
            get { return GetValue( ItemsViewSourceProperty ); }
            set { SetValue( ItemsViewSourceProperty, value ); }
        }

        public CollectionViewSource CollectionViewSource {
            get { return _innerViewSource; }
        }

        public Type UsingType {
            get { return ( Type ) GetValue( UsingTypeProperty ); }
            set { SetValue( UsingTypeProperty, value ); }
        }

        public string ShowColumns {
            get { return ( string ) GetValue( ShowColumnsProperty ); }
            set { SetValue( ShowColumnsProperty, value ); }
        }

        public string FiltredColumns {
            get { return ( string ) GetValue( FiltredColumnsProperty ); }
            set { SetValue( FiltredColumnsProperty, value ); }
        }

        public bool AllowUserSettingColumns {
            get { return ( bool ) GetValue( AllowUserSettingColumnsProperty ); }
            set { SetValue( AllowUserSettingColumnsProperty, value ); }
        }

        /// <summary>
        /// Holds at most one filter per property. A row is shown only when every stored filter
        /// accepts that row's value. The dictionary is cleared when the item type changes, because
        /// the old descriptors belong to the previous type.
        /// </summary>
        private Dictionary< PropertyDescriptor, IItemFilter > AllFilters {
            get;
            set;
        }

        /// <summary>
        /// Returns null while UsingType is unset. Otherwise it lists the properties in ShowColumns
        /// order, or in TypeDescriptor order when ShowColumns is blank. A name is matched ignoring
        /// case, and a name listed twice yields two columns.
        /// </summary>
        private IEnumerable< PropertyDescriptor > ShowProperties {
            get {
                if ( UsingType != null ) {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties( UsingType );
                    IEnumerable< PropertyDescriptor > candidates;
                    if ( string.IsNullOrWhiteSpace( ShowColumns ) )
                        candidates = properties.Cast< PropertyDescriptor >();
                    else
                        candidates = ShowColumns.Split( new[] {',', ' '} )
                                           .Select( column => properties.Find( column, true ) )
                                           .Where( property => property != null );
                    // String is itself IEnumerable, so it is let through explicitly while
                    // collection properties are left out. A property marked Browsable(false) is
                    // also left out. For example, with "Orders Name", where Orders is a list, only
                    // Name remains.
                    return candidates.Where( property => !typeof( IEnumerable ).IsAssignableFrom( property.PropertyType ) || property.PropertyType == typeof( string ) )
                                .Select( property => new {property, browaseble = property.Attributes [ typeof( BrowsableAttribute ) ] as BrowsableAttribute} )
                                .Where( a => a.browaseble == null || a.browaseble.Browsable )
                                .Select( a => a.property );
                }
                return null;
            }
        }

        /// <summary>
        /// Split the same way as ShowColumns. Empty entries can appear but never match, because the
        /// list is only checked with Contains against property names. Unlike ShowColumns, this
        /// match is case-sensitive.
        /// </summary>
        private IList< string > FiltredColumnsList {
            get {
                if ( string.IsNullOrWhiteSpace( FiltredColumns ) )
                    return new List< string >();
                else
                    return FiltredColumns.Split( new[] {',', ' '} );
            }
        }

        /// <summary>
        /// These accessors for the attached flags throw ArgumentNullException for a null element
        /// before they touch the property.
        /// </summary>
        public static void SetIsFiltred( UIElement element, bool value ) {
            if ( element == null ) {
                throw new ArgumentNullException( "element" );
            }
            element.SetValue( IsFiltredProperty, value );
        }

        [AttachedPropertyBrowsableForChildren]
        public static bool GetIsFiltred( UIElement element ) {
            if ( element == null ) {
                throw new ArgumentNullException( "element" );
            }
            return ( bool ) element.GetValue( IsFiltredProperty );
        }

        public static void SetIsFiltring( UIElement element, bool value ) {
            if ( element == null ) {
                throw new ArgumentNullException( "element" );
            }
            element.SetValue( IsFiltringProperty, value );
        }

        [AttachedPropertyBrowsableForChildren]
        public static bool GetIsFiltring( UIElement element ) {
            if ( element == null ) {
                throw new ArgumentNullException( "element" );
            }
            return ( bool ) element.GetValue( IsFiltringProperty );
        }

        /// <summary>
        /// The item type comes from the new collection. Only when a type is found and it differs
        /// from the current one are the filters cleared and UsingType replaced, which then
        /// regenerates the columns. A null source, or one with no type to read, keeps the old
        /// columns and filters.
        /// </summary>
        protected override void OnItemsSourceChanged( IEnumerable oldValue, IEnumerable newValue ) {
            Type itemType = GetItemType( newValue );
            if ( itemType != null && itemType != UsingType ) {
                AllFilters.Clear();
                UsingType = itemType;
            }

            //если свойство было установлено извне, а не через ItemsViewSource, то фильтруем через Items.Filter
            if ( _innerViewSource == null || !_innerViewSource.View.Equals( CollectionViewSource.GetDefaultView( newValue ) ) ) {
                // The view calls OnFilter for each item whenever it refreshes, so a later Refresh
                // after AllFilters changes is enough to re-filter.
                Items.Filter = OnFilter;
            }
        }

        #region Columns Settings

        /// <summary>
        /// Builds the candidate properties with the same rules as ShowProperties, but ignores
        /// ShowColumns so that hidden columns can be chosen again. The popup is the "POPUP"
        /// template part of the button that raised the command. Nothing happens when that part is
        /// missing or the item type is not known yet.
        /// </summary>
        private static void OnColumnsSetting( object sender, ExecutedRoutedEventArgs executedRoutedEventArgs ) {
            FilteredDataGrid dataGrid = ( FilteredDataGrid ) sender;

            Button button = ( Button ) executedRoutedEventArgs.OriginalSource;
            ColumnsSettingPopup popup = button.Template.FindName( "POPUP", button ) as ColumnsSettingPopup;
            if ( popup == null || dataGrid.UsingType == null ) {
                return;
            }
            List< PropertyDescriptor > collection =
                TypeDescriptor.GetProperties( dataGrid.UsingType )
                              .Cast< PropertyDescriptor >()
                              .Where( property => !typeof( IEnumerable ).IsAssignableFrom( property.PropertyType ) || property.PropertyType == typeof( string ) )
                              .Select( property => new {property, browaseble = property.Attributes [ typeof( BrowsableAttribute ) ] as BrowsableAttribute} )
                              .Where( a => a.browaseble == null || a.browaseble.Browsable )
                              .Select( a => a.property )
                              .ToList();

            popup.AllColumns = collection;
            // Отмечаем галочкой уже отображенные 
            popup.ChooseColumns = dataGrid.ShowColumns == null ? ( IList< string > ) collection.Select( p => p.Name ).ToList() : dataGrid.ShowColumns.Split( new[] {',', ' '} );

            popup.IsOpen = true;
            // The handler writes back only when the popup reports a confirmed choice with at least
            // one column. For example, choosing Name and Price stores "Name,Price", and the
            // ShowColumns callback then rebuilds the columns in that order.
            popup.Closed += ( s, e1 ) => {
                ColumnsSettingPopup pop = ( ColumnsSettingPopup ) s;
                if ( pop.Choosed && pop.ChooseColumns.Count > 0 ) {
                    dataGrid.ShowColumns = string.Join( ",", pop.ChooseColumns );
                }
            };
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Finds the clicked header's column by walking up from the button. It then settles any
        /// pending row edit, picks filter content that matches the bound property's type, and gives
        /// the popup an apply action that updates AllFilters, swaps the header style and refreshes
        /// the view.
        /// </summary>
        private static void OnCallFilter( object sender, ExecutedRoutedEventArgs e ) {
            ButtonBase button = e.OriginalSource as ButtonBase;
            DataGridColumnHeader columnHeader = Helper.FindVisualParent< DataGridColumnHeader >( button );
            DataGridColumn column = columnHeader.Column;

            FilteredDataGrid dataGrid = ( FilteredDataGrid ) sender;
            IEditableCollectionViewAddNewItem itemCollection = dataGrid.Items;

            // A pending new row or row edit is committed when it reports no IDataErrorInfo.Error,
            // otherwise cancelled. WPF does not allow refreshing a view while an add or edit is in
            // progress.
            if ( itemCollection.IsAddingNew ) {
                if ( !( itemCollection.CurrentAddItem is IDataErrorInfo ) || string.IsNullOrEmpty( ( itemCollection.CurrentAddItem as IDataErrorInfo ).Error ) )
                    dataGrid.CommitEdit( DataGridEditingUnit.Row, true );
                else {
                    // Before the new row is cancelled, the current cell is moved onto that row in
                    // the first column. This step reads Columns[0], so it expects at least one
                    // column.
                    dataGrid.CurrentCell = new DataGridCellInfo( itemCollection.CurrentAddItem, dataGrid.Columns [ 0 ] );
                    dataGrid.CancelEdit( DataGridEditingUnit.Row );
                }
            }

            if ( itemCollection.IsEditingItem ) {
                IDataErrorInfo editErrorInfo = itemCollection.CurrentEditItem as IDataErrorInfo;
                if ( editErrorInfo == null || string.IsNullOrEmpty( editErrorInfo.Error ) )
                    dataGrid.CommitEdit( DataGridEditingUnit.Row, true );
                else
                    dataGrid.CancelEdit( DataGridEditingUnit.Row );
            }


            // From the library theme, "FiltredColumnHeader" is used for a filterable column with
            // no active filter and "FiltringColumnHeader" for a column whose filter is set, as the
            // apply actions below show.
            ResourceDictionary themeDictionary = new ResourceDictionary {
                Source = new Uri( "pack://application:,,,/Elvedex.Common.Controls;component/themes/FilteredDataGrid.xaml" )
            };

            Style filtredColumnStyle = ( Style ) themeDictionary [ "FiltredColumnHeader" ];
            Style filtringColumnStyle = ( Style ) themeDictionary [ "FiltringColumnHeader" ];


            FilterPopup popup = button.Template.FindName( "POPUP", button ) as FilterPopup;
            if ( popup == null ) {
                return;
            }

            //Поиск фильтра, если он существует
            string name = ( string ) column.GetValue( NameProperty );
            PropertyDescriptor property = TypeDescriptor.GetProperties( dataGrid.UsingType ).Find( name, true );
            IItemFilter currentFilter;
            // Leaves currentFilter null when the property has no filter yet, so each branch below
            // opens with empty content.
            dataGrid.AllFilters.TryGetValue( property, out currentFilter );


            // The variant list comes from a generic static helper called by reflection with the
            // enum type. The filter already stored is read as a PositiveValueFilter so that its
            // value is preselected. A null selection removes the filter.
            if ( property.PropertyType.IsEnum ) {
                object variants = typeof( CollectionFilterHelper ).GetMethod( "GetVariantsWithAll" ).MakeGenericMethod( new[] {property.PropertyType} ).Invoke( null, null );
                object value = null;
                if ( currentFilter != null ) {
                    value = ( ( PositiveValueFilter ) currentFilter ).TestValue;
                }
                EnumFilter filterContent = new EnumFilter( ( IList ) variants, value );
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( filterContent.SelectedValue == null ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new PositiveValueFilter( filterContent.SelectedValue );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }
            // For a bool property the popup shows three states. A null selection means no filter,
            // and true or false keeps only rows that have that value.
            if ( typeof( bool ).IsAssignableFrom( property.PropertyType ) ) {
                object value = null;
                if ( currentFilter != null ) {
                    value = ( ( PositiveValueFilter ) currentFilter ).TestValue;
                }
                BoolFilter filterContent = new BoolFilter( ( bool? ) value );
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( filterContent.SelectedValue == null ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new PositiveValueFilter( filterContent.SelectedValue );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }
            // Blank or whitespace text removes the filter. Any other text is stored as a
            // StringValueFilter on that string.
            if ( typeof( string ).IsAssignableFrom( property.PropertyType ) ) {
                string testString = null;
                if ( currentFilter != null ) {
                    testString = ( currentFilter as StringValueFilter ).TestValue;
                }
                StringFilter filterContent = new StringFilter( testString );
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( string.IsNullOrWhiteSpace( filterContent.TestString ) ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new StringValueFilter( filterContent.TestString );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }
            // IsAssignableFrom on a value type matches only that exact type, so nullable float and
            // double properties do not reach this branch. Float values are also filtered with a
            // double range.
            if ( typeof( float ).IsAssignableFrom( property.PropertyType ) || typeof( double ).IsAssignableFrom( property.PropertyType ) ) {
                double? downValue = null, topValue = null;
                if ( currentFilter != null ) {
                    downValue = ( currentFilter as DiapasonValueFilter< double > ).DownValue;
                    topValue = ( currentFilter as DiapasonValueFilter< double > ).TopValue;
                }
                DoubleFilter filterContent = new DoubleFilter( downValue, topValue );
                // A MinMaxValue attribute on the property limits the range that can be entered in
                // the popup, matching the limits of the cell editor.
                MinMaxValueAttribute minMaxValue =
                    ( MinMaxValueAttribute ) property.Attributes [ typeof( MinMaxValueAttribute ) ];
                if ( minMaxValue != null ) {
                    filterContent.MinValue = minMaxValue.Min;
                    filterContent.MaxValue = minMaxValue.Max;
                }
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( filterContent.NoFilter ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new DiapasonValueFilter< double >( filterContent.DownValue, filterContent.TopValue );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }
            // Int and decimal share one decimal range filter. A stored filter is therefore read
            // back as DiapasonValueFilter of decimal for both types.
            if ( typeof( int ).IsAssignableFrom( property.PropertyType ) || typeof( decimal ).IsAssignableFrom( property.PropertyType ) ) {
                decimal? downValue = null, topValue = null;
                if ( currentFilter != null ) {
                    downValue = ( currentFilter as DiapasonValueFilter< decimal > ).DownValue;
                    topValue = ( currentFilter as DiapasonValueFilter< decimal > ).TopValue;
                }
                DecimalFilter filterContent = new DecimalFilter( downValue, topValue );
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( filterContent.NoFilter ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new DiapasonValueFilter< decimal >( filterContent.DownValue, filterContent.TopValue );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }
            // A DateTime property gets a lower and upper date bound. When the popup reports
            // NoFilter, the entry is removed instead of storing an open range.
            if ( typeof( DateTime ).IsAssignableFrom( property.PropertyType ) ) {
                DateTime? downValue = null, topValue = null;
                if ( currentFilter != null ) {
                    downValue = ( currentFilter as DiapasonValueFilter< DateTime > ).DownValue;
                    topValue = ( currentFilter as DiapasonValueFilter< DateTime > ).TopValue;
                }
                DateTimeFilter filterContent = new DateTimeFilter( downValue, topValue );
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( filterContent.NoFilter ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new DiapasonValueFilter< DateTime >( filterContent.DownValue, filterContent.TopValue );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }
            // The enum check keeps enum combo columns, which were handled above, out of this
            // branch. For any other combo column this branch runs after whichever type branch
            // matched, so its content and apply action replace theirs. The choices come from the
            // column's own ItemsSource.
            if ( column is DataGridComboBoxColumn && !property.PropertyType.IsEnum ) {
                IList< object > testValues = null;
                if ( currentFilter != null ) {
                    testValues = ( currentFilter as ListValueFilter ).TestValue;
                }
                ListFilter filterContent = new ListFilter( ( column as DataGridComboBoxColumn ).ItemsSource, testValues );
                popup.FilterContent = filterContent;

                popup.ApplyFilter = () => {
                    if ( filterContent.NoFilter ) {
                        dataGrid.AllFilters.Remove( property );
                        column.HeaderStyle = filtredColumnStyle;
                    } else {
                        dataGrid.AllFilters [ property ] = new ListValueFilter( filterContent.ChooseValues );
                        column.HeaderStyle = filtringColumnStyle;
                    }
                    CollectionViewSource.GetDefaultView( dataGrid.ItemsSource ).Refresh();
                };
            }


            // The apply action set above captures the property, column, styles and content.
            // Whenever the popup invokes it, the change is applied to this grid's filters and
            // headers.
            popup.IsOpen = true;
        }

        #endregion

        #region Columns generating

        /// <summary>
        /// Any change of item type, including to or from null, rebuilds the generated columns.
        /// </summary>
        private static void OnUsingTypeChange( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args ) {
            if ( args.NewValue != args.OldValue ) {
                GenerateColumns( dependencyObject );
            }
        }

        private static void OnShowColumnsChange( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            if ( e.NewValue != e.OldValue ) {
                GenerateColumns( d );
            }
        }

        /// <summary>
        /// Removes the columns marked as generated, then builds new ones from CustomColumns when it
        /// has entries, or from ShowProperties otherwise. Each column is created, bound and then
        /// passed through FinalAddColumn. Columns declared by hand stay in place, and the generated
        /// ones are added after them.
        /// </summary>
        private static void GenerateColumns( DependencyObject dependencyObject ) {
            FilteredDataGrid dataGrid = ( FilteredDataGrid ) dependencyObject;

            if ( !dataGrid.AutoGenerate ) {
                return;
            }

            // The loop runs backwards so that RemoveAt does not shift columns that have not been
            // checked yet. With three columns it visits index 2, then 1, then 0.
            for ( int i = dataGrid.Columns.Count - 1; i >= 0; i-- ) {
                //автогенерированный столбец больше не нужен (возможно он не отображает выбранное свойство)
                if ( ( bool ) dataGrid.Columns [ i ].GetValue( IsGeneratedProperty ) ) {
                    dataGrid.Columns.RemoveAt( i );
                }
            }

            if ( dataGrid.UsingType != null ) {
                // Header styles and the "DatePickerStyle" used by date editors come from the theme
                // dictionary. The default text-editing style comes from the library's Styles.xaml.
                ResourceDictionary dic = new ResourceDictionary {
                    Source = new Uri( "pack://application:,,,/Elvedex.Common.Controls;component/themes/FilteredDataGrid.xaml" )
                };

                Style filtredColumnStyle = ( Style ) dic [ "FiltredColumnHeader" ];
                Style filtringColumnStyle = ( Style ) dic [ "FiltringColumnHeader" ];

                Style dataTextBoxLimit = ( Style ) new ResourceDictionary {
                    Source = new Uri( "pack://application:,,,/Elvedex.Common.Controls;component/Styles.xaml" )
                } [ "dataTextBoxLimit" ];


                // This default gives two decimal places for double and decimal cells, so 3.14159
                // is shown as "3.14". A custom column's FormatString overrides it.
                string stringFormat = "f2";

                if ( dataGrid.CustomColumns != null && dataGrid.CustomColumns.Any() ) {
                    PropertyDescriptorCollection props = TypeDescriptor.GetProperties( dataGrid.UsingType );


                    foreach ( FiltredColumn custumCol in dataGrid.CustomColumns ) {
                        // Entries are looked up ignoring case. An entry whose property is not
                        // found ends the whole method, so it and every later entry get no column,
                        // and the current-cell reset below is skipped.
                        PropertyDescriptor itemProperty = props.Find( custumCol.Property, true );
                        if ( itemProperty == null )
                            return;

                        DataGridComboBoxColumn comboBoxColumn = null;
                        DataGridColumn dataGridColumn = GenerateDataGridColumn( itemProperty, dataTextBoxLimit, dic, ref comboBoxColumn, custumCol.FormatString ?? stringFormat );
                        dataGridColumn.Header = custumCol.Header ?? itemProperty.DisplayName;
                        SetBindingForColumn( dataGridColumn, comboBoxColumn, itemProperty );


                        dataGridColumn.Width = custumCol.Width;

                        #region Final и OnAutoGeneratingColumn

                        FinalAddColumn( itemProperty, dataGridColumn, dataGrid, filtringColumnStyle, filtredColumnStyle, custumCol.UseFilter );

                        #endregion
                    }
                } else {
                    // Columns follow ShowProperties order and use the property's DisplayName as
                    // the header. A column gets a filter header only when its exact property name
                    // is listed in FiltredColumns.
                    foreach ( PropertyDescriptor itemProperty in dataGrid.ShowProperties ) {
                        DataGridComboBoxColumn comboBoxColumn = null;
                        DataGridColumn dataGridColumn = GenerateDataGridColumn( itemProperty, dataTextBoxLimit, dic, ref comboBoxColumn, "f2" );

                        dataGridColumn.Header = itemProperty.DisplayName;


                        SetBindingForColumn( dataGridColumn, comboBoxColumn, itemProperty );

                        #region Final и OnAutoGeneratingColumn

                        FinalAddColumn( itemProperty, dataGridColumn, dataGrid, filtringColumnStyle, filtredColumnStyle, dataGrid.FiltredColumnsList.Contains( itemProperty.Name ) );

                        #endregion
                    }
                }

                // тут исправляем ситуацию с исключением DataGridFewIndex
                if ( dataGrid.CurrentCell.Column != null ) {
                    // The current cell is reset only when it references a column, which may be one
                    // of those removed above.
                    dataGrid.CurrentCell = dataGrid._unsetCellInfo;
                }
            }
        }

        /// <summary>
        /// Raises the grid's AutoGeneratingColumn event so that handlers can cancel the column or
        /// swap in another one. The column is marked as generated and named after its property only
        /// when the event is not cancelled, and eventArgs.Column is used so a swap is honoured.
        /// </summary>
        private static void FinalAddColumn( PropertyDescriptor itemProperty, DataGridColumn dataGridColumn, FilteredDataGrid dataGrid, Style filtringColumnStyle, Style filtredColumnStyle, bool useFilter ) {
            DataGridAutoGeneratingColumnEventArgs eventArgs = new DataGridAutoGeneratingColumnEventArgs( itemProperty.Name, itemProperty.PropertyType, dataGridColumn );
            dataGrid.OnAutoGeneratingColumn( eventArgs );
            if ( !eventArgs.Cancel ) {
                eventArgs.Column.SetValue( IsGeneratedProperty, true );
                eventArgs.Column.SetValue( NameProperty, itemProperty.Name );

                if ( useFilter ) {
                    // Because AllFilters survives a regeneration for the same item type, a column
                    // that is rebuilt still shows the active-filter header while its filter stays
                    // in force.
                    eventArgs.Column.HeaderStyle = dataGrid.AllFilters.ContainsKey( itemProperty ) ? filtringColumnStyle : filtredColumnStyle;
                }

                dataGrid.Columns.Add( eventArgs.Column );
            }
        }

        /// <summary>
        /// Устанавливает двухсторонний бинд для колонки
        /// </summary>
        /// <param name="dataGridColumn">База (до Combobox можно привести)</param>
        /// <param name="comboBoxColumn">Combobox</param>
        /// <param name="itemProperty">Свойство элемента</param>
        private static void SetBindingForColumn( DataGridColumn dataGridColumn, DataGridComboBoxColumn comboBoxColumn, PropertyDescriptor itemProperty ) {
            // Template columns for DateTime, double, decimal and int are neither bound nor combo
            // columns. They get no binding here, because their templates bind the property
            // themselves.
            DataGridBoundColumn boundColumn = dataGridColumn as DataGridBoundColumn;
            if ( boundColumn != null || comboBoxColumn != null ) {
                Binding itemBind;
                if ( comboBoxColumn != null ) {
                    itemBind = new CommonBinding( itemProperty.Name );
                    // The combo column binds its selected value, which is the variant's Key set
                    // through SelectedValuePath in GenerateDataGridColumn.
                    comboBoxColumn.SelectedValueBinding = itemBind;
                } else {
                    itemBind = new CommonBinding( itemProperty.Name );
                    boundColumn.Binding = itemBind;
                }
                // A read-only property gets a one-way binding and a read-only column, so no edit
                // tries to write it back.
                if ( itemProperty.IsReadOnly ) {
                    itemBind.Mode = BindingMode.OneWay;
                    dataGridColumn.IsReadOnly = true;
                }
            }
        }


        /// <summary>
        /// Picks the column type by testing the property type in order: enum, string, bool, Uri,
        /// DateTime, double, decimal, int, then a plain text column. comboBoxColumn is set only for
        /// enums. IsAssignableFrom matches value types exactly, so a property of type int? falls
        /// through to the plain text column.
        /// </summary>
        private static DataGridColumn GenerateDataGridColumn( PropertyDescriptor itemProperty, Style dataTextBoxLimit, ResourceDictionary dic, ref DataGridComboBoxColumn comboBoxColumn, string stringFormat ) {
            DataGridColumn dataGridColumn;
            Type propertyType = itemProperty.PropertyType;
            if ( propertyType.IsEnum ) {
                // The helper is called by reflection with the enum type. Its items are shown by
                // their Value member and stored by their Key member.
                IList variants = ( IList ) typeof( CollectionFilterHelper ).GetMethod( "GetBrowasebleVariants" ).MakeGenericMethod( new[] {propertyType} ).Invoke( null, null );

                comboBoxColumn = new DataGridComboBoxColumn {
                    ItemsSource = variants,
                    DisplayMemberPath = "Value",
                    SelectedValuePath = "Key"
                };
                dataGridColumn = comboBoxColumn;
            } else if ( typeof( string ).IsAssignableFrom( propertyType ) ) {
                DataGridTextColumn textColumn = new DataGridTextColumn();
                dataGridColumn = textColumn;

                // Without a MaxLength attribute the shared dataTextBoxLimit style is used. With
                // one, a new style based on the default editing style sets TextBox.MaxLength to
                // the attribute's Max.
                MaxLengthAttribute maxLengthAttribute = ( MaxLengthAttribute ) itemProperty.Attributes [ typeof( MaxLengthAttribute ) ];
                if ( maxLengthAttribute == null ) {
                    textColumn.EditingElementStyle = dataTextBoxLimit;
                } else {
                    Style style = new Style( typeof( TextBox ), DataGridTextColumn.DefaultEditingElementStyle );
                    style.Setters.Add( new Setter( TextBox.MaxLengthProperty, maxLengthAttribute.Max ) );

                    textColumn.EditingElementStyle = style;
                }
            } else if ( typeof( bool ).IsAssignableFrom( propertyType ) ) {
                dataGridColumn = new DataGridCheckBoxColumn();
            } else if ( typeof( Uri ).IsAssignableFrom( propertyType ) ) {
                dataGridColumn = new DataGridHyperlinkColumn();
            } else if ( typeof( DateTime ).IsAssignableFrom( propertyType ) ) {
                DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();

                DataTemplate cellTemplate = new DataTemplate();
                FrameworkElementFactory cellFactory = new FrameworkElementFactory( typeof( TextBlock ) );
                cellFactory.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                cellFactory.SetValue( FrameworkElement.MarginProperty, new Thickness( 2, 0, 0, 0 ) );
                // The cell shows the date as two-digit day, two-digit month and four-digit year,
                // separated by dots.
                Binding binding = new Binding( itemProperty.Name ) {
                    StringFormat = "dd.MM.yyyy"
                };
                cellFactory.SetBinding( TextBlock.TextProperty, binding );
                cellTemplate.VisualTree = cellFactory;
                templateColumn.CellTemplate = cellTemplate;


                DataTemplate editTemplate = new DataTemplate {
                    VisualTree = new FrameworkElementFactory( typeof( Grid ) )
                };
                // The non-focusable Grid passes focus to the element named "datePicker" through
                // FocusedElement, so a cell that enters edit mode focuses the picker. The name set
                // below must match this ElementName.
                editTemplate.VisualTree.SetValue( FocusableProperty, false );
                editTemplate.VisualTree.SetBinding( FocusManager.FocusedElementProperty, new Binding {ElementName = "datePicker"} );

                FrameworkElementFactory editFactory = new FrameworkElementFactory( typeof( DatePicker ) );
                editFactory.SetValue( NameProperty, "datePicker" );
                editFactory.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                editFactory.SetValue( StyleProperty, dic [ "DatePickerStyle" ] );
                editFactory.SetBinding( DatePicker.SelectedDateProperty, new Binding( itemProperty.Name ) {
                    Mode = BindingMode.TwoWay
                } );
                editTemplate.VisualTree.AppendChild( editFactory );
                templateColumn.CellEditingTemplate = editTemplate;


                dataGridColumn = templateColumn;
            } else if ( typeof( double ).IsAssignableFrom( propertyType ) ) {
                // The value is shown right-aligned with the column's format string. Editing uses a
                // DoubleUpDown with the same format, the attribute's limits when present, and a
                // two-way binding to the property.
                DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();

                DataTemplate cellTemplate = new DataTemplate();
                FrameworkElementFactory cellFactory = new FrameworkElementFactory( typeof( TextBlock ) );
                cellFactory.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                cellFactory.SetValue( FrameworkElement.MarginProperty, new Thickness( 2, 0, 2, 0 ) );
                cellFactory.SetValue( TextBlock.TextAlignmentProperty, TextAlignment.Right );
                Binding binding = new Binding( itemProperty.Name ) {StringFormat = stringFormat};
                cellFactory.SetBinding( TextBlock.TextProperty, binding );
                cellTemplate.VisualTree = cellFactory;
                templateColumn.CellTemplate = cellTemplate;

                DataTemplate editTemplate = new DataTemplate {
                    VisualTree = new FrameworkElementFactory( typeof( Grid ) )
                };
                editTemplate.VisualTree.SetValue( FocusableProperty, false );
                editTemplate.VisualTree.SetBinding( FocusManager.FocusedElementProperty, new Binding {ElementName = "numericUpDown"} );

                // The name "numericUpDown" ties this editor to the ElementName binding on the Grid
                // above, which gives the editor focus.
                FrameworkElementFactory customElement = new FrameworkElementFactory( typeof( Xceed.Wpf.Toolkit.DoubleUpDown ) );
                customElement.SetValue( NameProperty, "numericUpDown" );
                customElement.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< double? >.FormatStringProperty, stringFormat );
                MinMaxValueAttribute minMaxValue =
                    ( MinMaxValueAttribute ) itemProperty.Attributes [ typeof( MinMaxValueAttribute ) ];
                if ( minMaxValue != null ) {
                    customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< double? >.MinimumProperty, minMaxValue.Min );
                    customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< double? >.MaximumProperty, minMaxValue.Max );
                }
                customElement.SetBinding( Xceed.Wpf.Toolkit.Primitives.UpDownBase< double? >.ValueProperty, new Binding( itemProperty.Name ) {
                    Mode = BindingMode.TwoWay
                } );
                editTemplate.VisualTree.AppendChild( customElement );
                templateColumn.CellEditingTemplate = editTemplate;


                dataGridColumn = templateColumn;
            } else if ( typeof( decimal ).IsAssignableFrom( propertyType ) ) {
                // Built the same way as the double column, but with a DecimalUpDown editor and
                // decimal-typed format, limit and value properties.
                DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();

                DataTemplate cellTemplate = new DataTemplate();
                FrameworkElementFactory cellFactory = new FrameworkElementFactory( typeof( TextBlock ) );
                cellFactory.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                cellFactory.SetValue( FrameworkElement.MarginProperty, new Thickness( 2, 0, 2, 0 ) );
                cellFactory.SetValue( TextBlock.TextAlignmentProperty, TextAlignment.Right );
                Binding binding = new Binding( itemProperty.Name ) {StringFormat = stringFormat};
                cellFactory.SetBinding( TextBlock.TextProperty, binding );
                cellTemplate.VisualTree = cellFactory;
                templateColumn.CellTemplate = cellTemplate;


                DataTemplate editTemplate = new DataTemplate {
                    VisualTree = new FrameworkElementFactory( typeof( Grid ) )
                };
                editTemplate.VisualTree.SetValue( FocusableProperty, false );
                editTemplate.VisualTree.SetBinding( FocusManager.FocusedElementProperty, new Binding {ElementName = "numericUpDown"} );

                FrameworkElementFactory customElement = new FrameworkElementFactory( typeof( Xceed.Wpf.Toolkit.DecimalUpDown ) );
                customElement.SetValue( NameProperty, "numericUpDown" );
                customElement.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< decimal? >.FormatStringProperty, stringFormat );
                MinMaxValueAttribute minMaxValue =
                    ( MinMaxValueAttribute ) itemProperty.Attributes [ typeof( MinMaxValueAttribute ) ];
                if ( minMaxValue != null ) {
                    customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< decimal? >.MinimumProperty, minMaxValue.Min );
                    customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< decimal? >.MaximumProperty, minMaxValue.Max );
                }
                customElement.SetBinding( Xceed.Wpf.Toolkit.Primitives.UpDownBase< decimal? >.ValueProperty, new Binding( itemProperty.Name ) {
                    Mode = BindingMode.TwoWay
                } );
                editTemplate.VisualTree.AppendChild( customElement );
                templateColumn.CellEditingTemplate = editTemplate;


                dataGridColumn = templateColumn;
            } else if ( typeof( int ).IsAssignableFrom( propertyType ) ) {
                DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();

                DataTemplate cellTemplate = new DataTemplate();
                FrameworkElementFactory cellFactory = new FrameworkElementFactory( typeof( TextBlock ) );
                cellFactory.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                cellFactory.SetValue( FrameworkElement.MarginProperty, new Thickness( 2, 0, 2, 0 ) );
                cellFactory.SetValue( TextBlock.TextAlignmentProperty, TextAlignment.Right );
                // No StringFormat is applied here, so integers are displayed with default
                // formatting.
                Binding binding = new Binding( itemProperty.Name );
                cellFactory.SetBinding( TextBlock.TextProperty, binding );
                cellTemplate.VisualTree = cellFactory;
                templateColumn.CellTemplate = cellTemplate;




                FrameworkElementFactory customElement = new FrameworkElementFactory( typeof( Xceed.Wpf.Toolkit.IntegerUpDown ) );
                customElement.SetValue( NameProperty, "numericUpDown" );
                customElement.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
                MinMaxValueAttribute minMaxValue =
                    ( MinMaxValueAttribute ) itemProperty.Attributes [ typeof( MinMaxValueAttribute ) ];
                if ( minMaxValue != null ) {
                    // Both limits are cast to int, so a fractional bound such as 9.7 becomes 9.
                    customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< int? >.MinimumProperty, ( int ) minMaxValue.Min );
                    customElement.SetValue( Xceed.Wpf.Toolkit.NumericUpDown< int? >.MaximumProperty, ( int ) minMaxValue.Max );
                }
                customElement.SetBinding( Xceed.Wpf.Toolkit.Primitives.UpDownBase< int? >.ValueProperty, new Binding( itemProperty.Name ) {Mode = BindingMode.TwoWay});



                // The editor is built first and then appended to the focus-forwarding Grid. The
                // result has the same structure as the double and decimal editors.
                FrameworkElementFactory editTemplateFactory = new FrameworkElementFactory( typeof( Grid ) );
                editTemplateFactory.SetValue( FocusableProperty, false );
                editTemplateFactory.SetBinding( FocusManager.FocusedElementProperty, new Binding {ElementName = "numericUpDown"} );
                editTemplateFactory.AppendChild( customElement );

                DataTemplate editTemplate = new DataTemplate();
                editTemplate.VisualTree = editTemplateFactory;
                templateColumn.CellEditingTemplate = editTemplate;


                dataGridColumn = templateColumn;
            } else {
                // Any other type, including nullable value types and plain classes, gets a text
                // column bound later by SetBindingForColumn.
                dataGridColumn = new DataGridTextColumn();
            }

            // Nullable<T> implements no interfaces, so, for example, an int? property produces a
            // column that cannot be sorted.
            if ( !typeof( IComparable ).IsAssignableFrom( propertyType ) ) {
                dataGridColumn.CanUserSort = false;
            }

            return dataGridColumn;
        }

        #endregion

        #region ItemsViewSourceProperty

        /// <summary>
        /// A null value clears both the wrapper and ItemsSource. A non-null value is used as the
        /// wrapper if it is a CollectionViewSource and is wrapped otherwise. Assigning the
        /// wrapper's view to ItemsSource triggers OnItemsSourceChanged, which sees the matching
        /// view and does not install Items.Filter.
        /// </summary>
        private static void OnItemsViewSourceChange( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args ) {
            FilteredDataGrid dataGrid = ( FilteredDataGrid ) dependencyObject;
            if ( args.NewValue == null ) {
                dataGrid._innerViewSource = null;
                dataGrid.ItemsSource = null;
            } else {
                if ( args.NewValue is CollectionViewSource ) {
                    dataGrid._innerViewSource = args.NewValue as CollectionViewSource;
                } else {
                    dataGrid._innerViewSource = new CollectionViewSource {Source = args.NewValue};
                }
                // Combining with the incoming Accepted keeps a rejection made by any Filter
                // handler that ran earlier on the same event. OnFilter is called only while the
                // item is still accepted.
                dataGrid._innerViewSource.Filter += ( sender, eventArgs ) => eventArgs.Accepted = eventArgs.Accepted && dataGrid.OnFilter( eventArgs.Item );
                dataGrid.ItemsSource = dataGrid._innerViewSource.View;
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a CollectionViewSource is always accepted. Any
        /// other value must be null, an IEnumerable, an IListSource or a DataSourceProvider, and
        /// must not be an ICollectionView. Passing a ListCollectionView therefore makes SetValue
        /// throw an ArgumentException.
        /// </summary>
        private static bool OnValidateItemsViewSource( object value ) {
            return value is CollectionViewSource
                   || ( value == null || value is IEnumerable
                        || value is IListSource
                        || value is DataSourceProvider ) && !( value is ICollectionView );
        }

        #endregion

        #region Filter

        /// <summary>
        /// With no filters every item passes. Otherwise each filter receives the item's value for
        /// its property, and the loop stops at the first rejection. For example, if the Name filter
        /// fails, the Price filter is not evaluated. The descriptors belong to UsingType, so the
        /// item must be of that type.
        /// </summary>
        private bool OnFilter( object objectItem ) {
            object item = objectItem;
            bool result = true;
            foreach ( KeyValuePair< PropertyDescriptor, IItemFilter > filtPair in AllFilters ) {
                object propertyValue = filtPair.Key.GetValue( item );
                if ( !filtPair.Value.Predicate( propertyValue ) ) {
                    result = false;
                    break;
                }
            }
            return result;
        }
        #endregion

        #region ItemType
        /// <summary>
        /// The first IEnumerable&lt;&gt; interface found on the collection's runtime type decides
        /// the item type, so a List of Order gives Order. If a type implements more than one such
        /// interface, whichever GetInterfaces returns first wins, since that order is not fixed.
        /// </summary>
        private Type GetItemType( IEnumerable collection )
        {
            if ( collection == null )
            {
                return null;
            }

            foreach (Type type in collection.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    Type[] arguments = type.GetGenericArguments();
                    // IEnumerableT(of T) should have 1 generic argument
                    if (arguments.Length == 1)
                    {
                        return arguments[0];
                    }
                }
            }

            // If not returned yet, try, the hard way, to get the type
            object representativeItem = GetRepresentativeItem(collection);
            return null == representativeItem ? null : representativeItem.GetType();
        }
        #endregion
        #region GetRepresentativeItem
        /// <summary>
        /// Enumerates from the start and stops at the first non-null item. For a list holding null
        /// and then an Order, it returns the Order. Only an empty list or one of nulls is read to
        /// the end.
        /// </summary>
        private object GetRepresentativeItem(IEnumerable collection)
        {
            // Get items enumerator
            IEnumerator collectionEnumarator = collection.GetEnumerator();

            // Get first non-null item in collection
            while (collectionEnumarator.MoveNext())
            {
                object representativeItem = collectionEnumarator.Current;

                if (null != representativeItem)
                {
                    return representativeItem;
                }
            }

            return null;
        }
        #endregion
        #endregion
    }
}
