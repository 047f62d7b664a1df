/*
 * Classifies ECanal channels: isChat is true for the generic chat channel and the four messenger
 * channels, isTelephony only for Telefonico, and every other value yields false.
 */
using WelnoVia.Enumerator;

namespace WelnoVia
{
    public static class ECanalExtensionMethods
    {
        public static bool isChat(this ECanal canal)
        {
            return canal == ECanal.Chat
                   || canal == ECanal.FacebookMessenger
                   || canal == ECanal.Telegram
                   || canal == ECanal.Whatsapp
                   || canal == ECanal.InstagramMessenger;
        }
        
        public static bool isTelephony(this ECanal canal)
        {
            return canal == ECanal.Telefonico;
        }
    }
}
