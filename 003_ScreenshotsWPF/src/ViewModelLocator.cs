/*
 * One SettingHandler instance, shared through a static property.
 */
namespace Screenshots.WPF
{
    public class ViewModelLocator
    {
        public static SettingHandler SettingHandler { get; } = new SettingHandler();
    }
}
