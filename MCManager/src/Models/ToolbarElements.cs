/*
 * The items the pages put on the shared toolbar: buttons, separators, a numeric box, a text box
 * and a combobox. Each is found by its Name (Toolbar.getElementByName) and tells its view when a
 * shown value changes. A numeric box passes each new value to its command; a combobox passes each
 * new selection to its delegate.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace MCManager.Models
{
    /// <summary>
    /// Called with the item chosen in a toolbar combobox.
    /// </summary>
    public delegate void SelectedFunctionTypeDelegate(string sFunctionType);

    /// <summary>
    /// An item of the toolbar.
    /// </summary>
    public interface IToolbarElement
    {
        string Name { get; }
    }

    /// <summary>
    /// Name and change notification shared by the toolbar items.
    /// </summary>
    public abstract class ToolbarElement : IToolbarElement, INotifyPropertyChanged
    {
        protected ToolbarElement(string name)
        {
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A button with text, image and tooltip; a click runs ToolbarCommand (the tool buttons have
    /// none and are handled by name in the toolbar view).
    /// </summary>
    public class ToolbarButton : ToolbarElement
    {
        private string _sText;
        private string _sImage;
        private string _sToolTip;
        private bool _bIsEnabled = true;

        public ToolbarButton(string name, string text, string imagePath, string toolTip, ICommand command = null)
            : base(name)
        {
            _sText = text;
            _sImage = imagePath;
            _sToolTip = toolTip;
            ToolbarCommand = command;
        }

        public ICommand ToolbarCommand { get; private set; }

        public string Text
        {
            get { return _sText; }
        }

        public string Image
        {
            get { return _sImage; }
        }

        public string ToolTip
        {
            get { return _sToolTip; }
        }

        public bool IsEnabled
        {
            get { return _bIsEnabled; }
            set
            {
                _bIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public void setText(string text)
        {
            _sText = text;
            OnPropertyChanged("Text");
        }

        public void setImage(string imagePath)
        {
            _sImage = imagePath;
            OnPropertyChanged("Image");
        }

        public void setToolTip(string toolTip)
        {
            _sToolTip = toolTip;
            OnPropertyChanged("ToolTip");
        }
    }

    /// <summary>
    /// A separator between groups of items.
    /// </summary>
    public class ToolbarSeparator : ToolbarElement
    {
        public ToolbarSeparator(string name)
            : base(name)
        {
        }
    }

    /// <summary>
    /// A labelled number within Minimum..Maximum; each new Value is passed to the command.
    /// </summary>
    public class ToolbarNumericBox : ToolbarElement
    {
        private int _iValue;
        private readonly ICommand _command;

        public ToolbarNumericBox(string name, int textSize, int width, string text, int value, int minimum, int maximum, ICommand command)
            : base(name)
        {
            TextSize = textSize;
            Width = width;
            Text = text;
            _iValue = value;
            Minimum = minimum;
            Maximum = maximum;
            _command = command;
        }

        /// <summary>
        /// Width of the label.
        /// </summary>
        public int TextSize { get; private set; }

        /// <summary>
        /// Width of the box.
        /// </summary>
        public int Width { get; private set; }

        public string Text { get; private set; }

        public int Minimum { get; private set; }

        public int Maximum { get; private set; }

        public int Value
        {
            get { return _iValue; }
            set
            {
                if (value != _iValue)
                {
                    _iValue = value;
                    OnPropertyChanged("Value");
                    if (_command != null)
                    {
                        _command.Execute(value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A labelled text in a colour, e.g. the macro status.
    /// </summary>
    public class ToolbarTextBox : ToolbarElement
    {
        private string _sValue;
        private Color _color;
        private bool _bIsEnabled = true;

        public ToolbarTextBox(string name, string text, string value, int textSize, bool isReadOnly, Color color)
            : base(name)
        {
            Text = text;
            _sValue = value;
            TextSize = textSize;
            IsReadOnly = isReadOnly;
            _color = color;
        }

        public string Text { get; private set; }

        /// <summary>
        /// Width of the label.
        /// </summary>
        public int TextSize { get; private set; }

        public bool IsReadOnly { get; private set; }

        public string Value
        {
            get { return _sValue; }
            set
            {
                _sValue = value;
                OnPropertyChanged("Value");
            }
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        public bool IsEnabled
        {
            get { return _bIsEnabled; }
            set
            {
                _bIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }

    /// <summary>
    /// A choice among Items; each new selection is passed to the delegate.
    /// </summary>
    public class ToolbarCombobox : ToolbarElement
    {
        private string _sSelectedItem;
        private readonly SelectedFunctionTypeDelegate _selectedDelegate;

        public ToolbarCombobox(string name, ObservableCollection<string> items, string selectedItem, int width, SelectedFunctionTypeDelegate selectedDelegate)
            : base(name)
        {
            Items = items;
            _sSelectedItem = selectedItem;
            Width = width;
            _selectedDelegate = selectedDelegate;
        }

        public ObservableCollection<string> Items { get; private set; }

        public int Width { get; private set; }

        public string SelectedItem
        {
            get { return _sSelectedItem; }
            set
            {
                _sSelectedItem = value;
                OnPropertyChanged("SelectedItem");
                if (_selectedDelegate != null)
                {
                    _selectedDelegate(value);
                }
            }
        }
    }
}
