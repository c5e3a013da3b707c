using System.ComponentModel;

namespace UI
{
    /// <summary>
    /// One text label for a level display: a position on the level scale and the text shown there.
    /// </summary>
    public class LevelTextEntry
    {
        /// <summary>
        /// The position is stored unchecked, so any double, including negative or NaN, is accepted.
        /// </summary>
        private double _Level;

        /// <summary>
        /// Starts as an empty string so a default entry never has null text, but both the setter
        /// and the constructor accept null.
        /// </summary>
        private string _Text = "";

        /// <summary>
        /// Gets or sets the level (position) of the level marker
        /// </summary>
        /// <value>A double value that specifies the position of the level marker in the graphics display area</value> 
        [DefaultValue(0)]
        [Description("The position of the level marker.")]
        [Category("LevelTextEntry")]
        [Browsable(true)]
        public double Level
        {
            // Plain storage with no change notification, so a display using this entry has to be
            // redrawn by its owner to show an edit.
            get
            {
                return _Level;
            }
            set
            {
                _Level = value;
            }
        }

        /// <summary>
        /// Gets or sets the text string of the given level marker.
        /// </summary>
        /// <value>A string that is the display text associated with the specified level marker.</value> 
        [DefaultValue("")]
        [Category("LevelTextEntry")]
        [Description("The text string to be displayed.")]
        [Localizable(true)]
        [Browsable(true)]
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
            }
        }

        /// <summary>
        /// Initializes a LevelTextEntry with all properties set to their default values.
        /// </summary>
        public LevelTextEntry()
        {
        }

        /// <summary>
        /// Configures a newly created LevelTextEntry with the specified values.
        /// </summary>
        /// <param name="level">The double the level has been set to.</param>
        /// <param name="text">The text string to which the Text property has been initialized.</param>
        public LevelTextEntry(double level, string text)
        {
            // Both values are taken as given, and null text is stored as null.
            _Level = level;
            _Text = text;
        }
    }
}
