namespace Raldania.Start
{
    public class LocaleY
    {
        /// <summary>Where this build is distributed; language choices are kept per region.</summary>
        public enum DistributionRegion
        {
            Taiwan,
        }
    }
}
