/*
 * Holds the sprite names that UI code passes to ResourceManager, for example BottomBarComponent's
 * inactive tab icons and bar background. Each value must match the asset name exactly, including
 * spelling and case, as in "Ellipse" and "LongButton". Field names and values do not always line
 * up: friendsIcon is "friends_icons", wardrobeButton is "change_outfit_icon" and cancel is
 * "Rectangle". The fields are static but not readonly, so an assignment anywhere changes the name
 * that every later lookup uses.
 */
namespace Assets._CrimeStories._Scripts.AssetBundles
{
    public static class UIMenuNames
    {
        public static string addToFavourite = "add_to_favorite_icon";
        public static string acceptIcon = "accept_icon";
        public static string addIcon = "add_icon";
        public static string browseIcon = "browse_icon";
        public static string browseIconInactive = "browse_icon_inactive";
        public static string cancelButton = "cancle_button";
        public static string crossLineDark = "cross_line_dark";
        public static string ellipse = "Ellipse";
        public static string favourtieIcon = "favorite_icon";
        public static string fbIcon = "FB_icon";
        public static string featuredIcon = "featured_icon";
        public static string featuredIconInactive = "featured_icon_inactive";
        public static string framePopup = "frame_popup";
        public static string friendsIcon = "friends_icons";
        public static string friendsIconInactive = "friends_icons_inactive";
        public static string headerLine = "header_line";
        public static string headerLine01 = "header_line_01";
        public static string homeButton = "home_button";
        public static string icon02 = "icon_02";
        public static string icon03 = "icon_03";
        public static string iconDown = "icon_down";
        public static string iconDownWhite = "icon_down_white";
        public static string newStoriesBackground = "new_stories_background";
        public static string notyficationIcon = "notyfications_icon";
        public static string optionOFF = "option_off";
        public static string optionON = "option_on";
        public static string optionsIconActive = "options_icon_active";
        public static string optionIconInactive = "options_icon_inactive";
        public static string optionButton = "options_button";
        public static string wardrobeButton = "change_outfit_icon";
        public static string playButton = "play_button";
        public static string playButtonInactive = "play_button_inactive";
        public static string progressBar = "progress_bar";
        public static string repeatIcon = "repeat_icon";
        public static string shapeBadge = "shape_badge";
        public static string shopButton = "shop_button";
        public static string topBarBackground = "top_bar_background";
        public static string longButton = "LongButton";
        public static string midButton = "mid_button";
        /// <summary>
        /// cancel and cancelButton name different sprites, "Rectangle" and "cancle_button".
        /// </summary>
        public static string cancel = "Rectangle";
        
    }
}
