/*
 * One selectable language: name, image, culture code and whether it is selected.
 */
namespace PelvaTec.Entity.Models
{
    public class LanguageModel
    {
        public string CultureCode { get; set; }

        public string Image { get; set; }

        public bool IsSelected { get; set; }

        public string Name { get; set; }
    }
}
