/*
 * Named well category with a description and a WPF color. ColorBrush builds a new SolidColorBrush
 * from Color on every read, and the protected internal constructor limits creation to this
 * assembly and subclasses.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;

namespace CYNOVIK.Core
{
    public class WellClass
    {
        public int ID { get; set; }

        [Required]
        public string Name { get; set; }
        public string Description { get; set; }

        public Color Color { get; set; }

        public Brush ColorBrush
        {
            get
            {
                return new SolidColorBrush(Color);
            }
        }

        protected internal WellClass() { }
    }
}
