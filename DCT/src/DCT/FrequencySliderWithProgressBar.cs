/*
 * Extends FrequencySlider with a template part named SliderProgressBar. The write-only
 * ProgressValue sets that bar's value, and it does nothing before the template is applied or if
 * the template has no such part.
 */
using System.Windows.Controls;

namespace DCT
{
    public class FrequencySliderWithProgressBar : FrequencySlider
    {
        private ProgressBar m_PB;

        override public void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ProgressBar pb = GetTemplateChild("SliderProgressBar") as ProgressBar;
            if (pb != null)
            {
                m_PB = pb;
            }
        }

        public double ProgressValue
        {
            set
            {
                if(m_PB!= null)
                {
                    m_PB.Value = value;
                }               
            }
        }
    }
}
