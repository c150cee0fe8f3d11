using UsurperRemake.Systems;

namespace UsurperRemake.Locations
{
    /// <summary>
    /// All values are fixed at construction. Only RaceName, Description and IntroText can change,
    /// because they are looked up again on every read.
    /// </summary>
    public class Courtesan
    {
        public string Name { get; }
        public CharacterRace Race { get; }
        public long Price { get; }
        public float DiseaseChance { get; }

        /// <summary>
        /// Localization key prefix for this courtesan's description and intro text.
        /// Resolved at access time so language changes take effect.
        /// </summary>
        public string TextId { get; }

        /// <summary>
        /// Recomputed on each read, so it follows the current language.
        /// </summary>
        public string RaceName => GameConfig.GetLocalizedRaceName(Race);
        public string Description => Loc.Get($"love_street.courtesan.{TextId}.desc");
        public string IntroText => Loc.Get($"love_street.courtesan.{TextId}.intro");

        public Courtesan(string name, CharacterRace race, long price, float diseaseChance, string textId)
        {
            Name = name;
            Race = race;
            Price = price;
            DiseaseChance = diseaseChance;
            TextId = textId;
        }
    }

    public class Gigolo
    {
        public string Name { get; }
        public CharacterRace Race { get; }
        public long Price { get; }
        public float DiseaseChance { get; }

        /// <summary>
        /// Localization key prefix for this gigolo's description and intro text.
        /// Resolved at access time so language changes take effect.
        /// </summary>
        public string TextId { get; }

        public string RaceName => GameConfig.GetLocalizedRaceName(Race);
        /// <summary>
        /// Keys sit under "gigolo", not "courtesan", so a gigolo and a courtesan can share a TextId
        /// without clashing. For example, TextId "x" gives "love_street.gigolo.x.desc".
        /// </summary>
        public string Description => Loc.Get($"love_street.gigolo.{TextId}.desc");
        public string IntroText => Loc.Get($"love_street.gigolo.{TextId}.intro");

        public Gigolo(string name, CharacterRace race, long price, float diseaseChance, string textId)
        {
            Name = name;
            Race = race;
            Price = price;
            DiseaseChance = diseaseChance;
            TextId = textId;
        }
    }
}
