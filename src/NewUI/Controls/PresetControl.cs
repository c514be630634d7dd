/*
 * Presents a preset picker made of a ComboBox of presets and Save, Reset and Delete buttons, all
 * looked up by name in the control template. Button clicks and combo box selection changes are
 * forwarded to ICommand properties, so the bound view model does the work. PresetList and Selected
 * are pushed into the combo box by property-changed callbacks, which do nothing until
 * OnApplyTemplate has found the combo box. OnApplyTemplate then replays both callbacks, so values
 * set earlier still reach it. The IsModified and enabled flags are mirrored into private fields by
 * their own callbacks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// These are the template parts that OnApplyTemplate looks up. If a template lacks one, the
    /// matching field stays null, and every use of these fields checks for that.
    /// </summary>
    [TemplatePart(Name = PartButtonSave, Type = typeof(Button))]
    [TemplatePart(Name = PartButtonReset, Type = typeof(Button))]
    [TemplatePart(Name = PartButtonDelete, Type = typeof(Button))]
    [TemplatePart(Name = PartContentList, Type = typeof(ComboBox))]
    public class PresetControl : ItemsControl
    {
        /// <summary>
        /// OnSetModified mirrors this into m_isModified, storing true only when the new value is
        /// true.
        /// </summary>
        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }

        /// <summary>
        /// SaveEnabled, ResetEnabled and DeleteEnabled use properties registered under those names.
        /// Their callbacks copy a non-null new value into the m_is...Enabled fields.
        /// </summary>
        public bool SaveEnabled
        {
            get { return (bool)GetValue(SaveButtonEnabledProperty); }
            set { SetValue(SaveButtonEnabledProperty, value); }
        }

        public bool ResetEnabled
        {
            get { return (bool)GetValue(ResetButtonEnabledProperty); }
            set { SetValue(ResetButtonEnabledProperty, value); }
        }

        public bool DeleteEnabled
        {
            get { return (bool)GetValue(DeleteButtonEnabledProperty); }
            set { SetValue(DeleteButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Executed with the selected ComboBoxItem as its parameter when the combo box selection
        /// changes, but only if CanExecute(null) returns true.
        /// </summary>
        public ICommand OnSelectCommand
        {
            get { return (ICommand)GetValue(OnSelectProperty); }
            set { SetValue(OnSelectProperty, value); }
        }

        /// <summary>
        /// The matching button clicks run SaveCommand, DeleteCommand and ResetCommand with a null
        /// parameter after CanExecute(null) returns true. If the command is null, the click does
        /// nothing.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return (ICommand)GetValue(SaveCommandProperty); }
            set { SetValue(SaveCommandProperty, value); }
        }

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public ICommand ResetCommand
        {
            get { return (ICommand)GetValue(ResetCommandProperty); }
            set { SetValue(ResetCommandProperty, value); }
        }

        /// <summary>
        /// OnPresetList copies the entries into the combo box. The selection handler reads the
        /// chosen entry back as a ComboBoxItem.
        /// </summary>
        public IEnumerable<object> PresetList
        {
            get { return (IEnumerable<object>)GetValue(PresetListProperty); }
            set { SetValue(PresetListProperty, value); }
        }

        /// <summary>
        /// OnSelected pushes this into the combo box as its text. A null value leaves the combo box
        /// unchanged.
        /// </summary>
        public string Selected
        {
            get { return (string)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// The three button names are copied to the buttons' automation names in OnApplyTemplate. A
        /// change made later reaches the buttons only when the template is applied again.
        /// </summary>
        public string SaveButtonName
        {
            get { return (string)GetValue(SaveButtonNameProperty); }
            set { SetValue(SaveButtonNameProperty, value); }
        }

        public string DeleteButtonName
        {
            get { return (string)GetValue(DeleteButtonNameProperty); }
            set { SetValue(DeleteButtonNameProperty, value); }
        }

        public string ResetButtonName
        {
            get { return (string)GetValue(ResetButtonNameProperty); }
            set { SetValue(ResetButtonNameProperty, value); }
        }

        public string SaveButtonTooltip
        {
            get { return (string) GetValue(SaveButtonTooltipProperty); }
            set { SetValue(SaveButtonTooltipProperty, value); }
        }

        public string DeleteButtonTooltip
        {
            get { return (string) GetValue(DeleteButtonTooltipProperty); }
            set { SetValue(DeleteButtonTooltipProperty, value); }
        }

        public string ResetButtonTooltip
        {
            get { return (string) GetValue(ResetButtonTooltipProperty); }
            set { SetValue(ResetButtonTooltipProperty, value); }
        }
        
        /// <summary>
        /// Assigns all the DependencyProperty fields declared below. The IsModified, enabled,
        /// PresetList and Selected registrations attach the callbacks that sync the private fields
        /// and the combo box.
        /// </summary>
        static PresetControl()
        {
            // The four commands are registered with RegisterAttached, but this class reads them
            // only through the instance wrappers above. They default to null.
            OnSelectProperty = DependencyProperty.RegisterAttached("OnSelectCommand", typeof(ICommand), typeof(PresetControl), new PropertyMetadata(null));
            SaveCommandProperty = DependencyProperty.RegisterAttached("SaveCommand", typeof(ICommand), typeof(PresetControl), new PropertyMetadata(null));
            DeleteCommandProperty = DependencyProperty.RegisterAttached("DeleteCommand", typeof(ICommand), typeof(PresetControl), new PropertyMetadata(null));
            ResetCommandProperty = DependencyProperty.RegisterAttached("ResetCommand", typeof(ICommand), typeof(PresetControl), new PropertyMetadata(null));
            IsModifiedProperty = DependencyProperty.Register("IsModified", typeof(bool), typeof(PresetControl), new PropertyMetadata(false, OnSetModified));
            SaveButtonEnabledProperty = DependencyProperty.Register("SaveEnabled", typeof(bool), typeof(PresetControl), new PropertyMetadata(false, OnSaveButtonEnabled));
            ResetButtonEnabledProperty = DependencyProperty.Register("ResetEnabled", typeof(bool), typeof(PresetControl), new PropertyMetadata(false, OnResetButtonEnabled));
            DeleteButtonEnabledProperty = DependencyProperty.Register("DeleteEnabled", typeof(bool), typeof(PresetControl), new PropertyMetadata(false, OnDeleteButtonEnabled));
            PresetListProperty = DependencyProperty.Register("PresetList", typeof(IEnumerable<object>), typeof(PresetControl), new PropertyMetadata(null, OnPresetList));
            SelectedProperty = DependencyProperty.Register("Selected", typeof(string), typeof(PresetControl), new PropertyMetadata(null, OnSelected));
            SaveButtonNameProperty = DependencyProperty.Register("SaveButtonName", typeof(string), typeof(PresetControl), new FrameworkPropertyMetadata(string.Empty));
            ResetButtonNameProperty = DependencyProperty.Register("ResetButtonName", typeof(string), typeof(PresetControl), new FrameworkPropertyMetadata(string.Empty));
            DeleteButtonNameProperty = DependencyProperty.Register("DeleteButtonName", typeof(string), typeof(PresetControl), new FrameworkPropertyMetadata(string.Empty));
            SaveButtonTooltipProperty = DependencyProperty.Register("SaveButtonTooltip", typeof(string), typeof(PresetControl), new FrameworkPropertyMetadata(string.Empty));
            ResetButtonTooltipProperty = DependencyProperty.Register("ResetButtonTooltip", typeof(string), typeof(PresetControl), new FrameworkPropertyMetadata(string.Empty));
            DeleteButtonTooltipProperty = DependencyProperty.Register("DeleteButtonTooltip", typeof(string), typeof(PresetControl), new FrameworkPropertyMetadata(string.Empty));
            // Makes WPF look for the default style keyed by this type. Unless a style is set
            // explicitly, that style must supply the template with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PresetControl), new FrameworkPropertyMetadata(typeof(PresetControl)));
        }

        /// <summary>
        /// Gives each instance its own empty collection, because a reference-type default in
        /// metadata would be shared by every instance. SetCurrentValue leaves any binding on
        /// PresetList in place. The callback this triggers does nothing, since the combo box isn't
        /// found yet and the list is empty.
        /// </summary>
        public PresetControl()
        {
            SetCurrentValue(PresetListProperty, new ObservableCollection<object>());
        }

        private const string PartButtonSave = "PART_ButtonSave";
        private const string PartButtonReset = "PART_ButtonReset";
        private const string PartButtonDelete = "PART_ButtonDelete";
        private const string PartContentList = "PART_ContentList";

        public static readonly DependencyProperty OnSelectProperty;
        public static readonly DependencyProperty SaveCommandProperty;
        public static readonly DependencyProperty DeleteCommandProperty;
        public static readonly DependencyProperty ResetCommandProperty;
        public static readonly DependencyProperty IsModifiedProperty;
        public static readonly DependencyProperty SaveButtonEnabledProperty;
        public static readonly DependencyProperty ResetButtonEnabledProperty;
        public static readonly DependencyProperty DeleteButtonEnabledProperty;
        public static readonly DependencyProperty PresetListProperty;
        public static readonly DependencyProperty SelectedProperty;
        public static readonly DependencyProperty SaveButtonNameProperty;
        public static readonly DependencyProperty ResetButtonNameProperty;
        public static readonly DependencyProperty DeleteButtonNameProperty;
        public static readonly DependencyProperty SaveButtonTooltipProperty;
        public static readonly DependencyProperty ResetButtonTooltipProperty;
        public static readonly DependencyProperty DeleteButtonTooltipProperty;
        
        /// <summary>
        /// Set in OnApplyTemplate. They are null before that, or when the template lacks the part.
        /// </summary>
        private Button m_saveButton;
        private Button m_resetButton;
        private Button m_deleteButton;

        private ComboBox m_presetComboBox;

        /// <summary>
        /// m_presetSelected holds the last non-null Selected value that was pushed to an existing
        /// combo box. The flags below mirror their dependency properties through the change
        /// callbacks.
        /// </summary>
        private string m_presetSelected;
        private bool m_isModified;
        private bool m_isSaveEnabled;
        private bool m_isResetEnabled;
        private bool m_isDeleteEnabled;

        /// <summary>
        /// Runs each time a template is applied. Each run looks up the parts again and attaches
        /// handlers to them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_saveButton = (Button)GetTemplateChild(PartButtonSave);
            m_resetButton = (Button)GetTemplateChild(PartButtonReset);
            m_deleteButton = (Button)GetTemplateChild(PartButtonDelete);
            m_presetComboBox = (ComboBox)GetTemplateChild(PartContentList);

            if (m_presetComboBox != null)
            {
                // The selection handler is attached before the items are copied, so any selection
                // change caused by filling the combo box is also forwarded to OnSelectCommand.
                m_presetComboBox.SelectionChanged += PresetComboBox_SelectionChanged;
                // Copies the control's own children, which are expected to be PresetControlItem
                // elements, into new ComboBoxItems that carry their Text and IsSelected. ID is not
                // carried over.
                foreach (var item in Items)
                {
                    PresetControlItem presetItem = item as PresetControlItem;
                    m_presetComboBox.Items.Add(new ComboBoxItem() { Content = presetItem.Text, IsSelected = presetItem.IsSelected });
                }

                // Replays the two callbacks for values set before the combo box existed. A
                // non-empty PresetList replaces the items just copied, and a non-null Selected
                // sets the combo box text. The old value is passed as null because neither
                // callback reads it.
                OnPresetList(this, new DependencyPropertyChangedEventArgs(PresetListProperty, null, PresetList));
                OnSelected(this, new DependencyPropertyChangedEventArgs(SelectedProperty, null, Selected));
            }
            if(m_saveButton != null)
            {
                m_saveButton.Click += OnSave;
                // Gives the button the name from SaveButtonName, which UI Automation clients such
                // as screen readers use.
                m_saveButton.SetValue(AutomationProperties.NameProperty, SaveButtonName);
            }
            if (m_deleteButton != null)
            {
                m_deleteButton.Click += OnDelete;
                m_deleteButton.SetValue(AutomationProperties.NameProperty, DeleteButtonName);
            }
            if (m_resetButton != null)
            {
                m_resetButton.Click += OnReset;
                m_resetButton.SetValue(AutomationProperties.NameProperty, ResetButtonName);
            }
        }

        /// <summary>
        /// Any new value other than a boolean true stores false.
        /// </summary>
        private static void OnSetModified(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControl control = d as PresetControl;
            bool? value = e.NewValue as bool?;
            control.m_isModified = value == true;
        }
        /// <summary>
        /// Only a non-null new value is copied. The reset and delete callbacks below follow the
        /// same pattern.
        /// </summary>
        private static void OnSaveButtonEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControl control = d as PresetControl;
            bool? value = e.NewValue as bool?;
            if (value != null)
            {
                control.m_isSaveEnabled = (bool)value;
            }
        }
        private static void OnResetButtonEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControl control = d as PresetControl;
            bool? value = e.NewValue as bool?;
            if (value != null)
            {
                control.m_isResetEnabled = (bool)value;
            }
        }  
        private static void OnDeleteButtonEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControl control = d as PresetControl;
            bool? value = e.NewValue as bool?;
            if (value != null)
            {
                control.m_isDeleteEnabled = (bool)value;
            }
        }
        /// <summary>
        /// Replaces the combo box items only once the template part exists and the new list has at
        /// least one entry. A null or empty list keeps the current items, for example those copied
        /// from Items.
        /// </summary>
        private static void OnPresetList(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControl control = d as PresetControl;
            IEnumerable<object> value = e.NewValue as IEnumerable<object>;
            if (control.m_presetComboBox != null && value != null && value.Any())
            {
                control.m_presetComboBox.Items.Clear();
                foreach (var item in value)
                {
                    // Each entry is added through an as-cast to ComboBoxItem, the same type the
                    // selection handler reads back.
                    control.m_presetComboBox.Items.Add(item as ComboBoxItem);
                }
            }
        }
        /// <summary>
        /// Before the template is applied, the value is not stored here at all. OnApplyTemplate
        /// replays it later from the Selected property.
        /// </summary>
        private static void OnSelected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControl control = d as PresetControl;
            string value = e.NewValue as string;
            if (control.m_presetComboBox != null && value != null)
            {
                control.m_presetSelected = value;
                control.m_presetComboBox.Text = value;
            }
        }
        
        /// <summary>
        /// Each click handler runs its command only when the command is set and CanExecute(null)
        /// allows it. Otherwise the click has no effect.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            if (SaveCommand != null && SaveCommand.CanExecute(null))
            {
                SaveCommand.Execute(null);
            }
        }
        private void OnDelete(object sender, RoutedEventArgs e)
        {
            if (DeleteCommand != null && DeleteCommand.CanExecute(null))
            {
                DeleteCommand.Execute(null);
            }
        }
        private void OnReset(object sender, RoutedEventArgs e)
        {
            if (ResetCommand != null && ResetCommand.CanExecute(null))
            {
                ResetCommand.Execute(null);
            }
        }
        /// <summary>
        /// CanExecute is asked with null, but Execute receives the selected item. That item is null
        /// when nothing is selected or when the selection isn't a ComboBoxItem.
        /// </summary>
        private void PresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OnSelectCommand != null && OnSelectCommand.CanExecute(null))
            {
                ComboBoxItem comboboxItem = (sender as ComboBox).SelectedItem as ComboBoxItem;
                OnSelectCommand.Execute(comboboxItem);
            }
        }
    }
}
