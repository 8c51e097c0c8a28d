/*
 * Named integer codes 1 to 5 for collection kinds; because they are static readonly rather than
 * const, they cannot be used as switch case labels.
 */
namespace VelteRo
{
    public static class CollectionType
    {
        public static readonly int MAIN_STORY = 1;
        public static readonly int SHORT_STORY = 2;
        public static readonly int CARD_GROW = 3;
        public static readonly int EVENT_DANCE_TRADE = 4;
        public static readonly int EVENT_COOK_TRADE = 5;
    }
}
