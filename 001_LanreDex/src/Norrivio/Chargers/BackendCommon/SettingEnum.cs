/*
 * Lists switchable settings as an enum with two members, fixed at 0 and 1. Each member carries
 * display text in eight languages through Translation attributes that pair a LanguageEnum with a
 * string.
 */
namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// Перечень функций приложения, которые можно включать/отключать
    /// </summary>
    public enum SettingEnum
    {
        /// <summary>
        /// Has value 0, so a SettingEnum left at its default is FH.
        /// </summary>
        [Translation(LanguageEnum.ru, "Гибкое резервирование денег на счете за зарядку")]
        [Translation(LanguageEnum.en, "Flexible account money holding for charging")]
        [Translation(LanguageEnum.fr, "Détention flexible de l'argent du compte pour la facturation")]
        [Translation(LanguageEnum.pt, "Retenção de dinheiro de conta flexível para cobrança")]
        [Translation(LanguageEnum.uk, "Гнучке резервування грошей на рахунок за зарядку")]
        [Translation(LanguageEnum.de, "Flexible Kontogeldhaltung zum Aufladen")]
        [Translation(LanguageEnum.zh, "灵活的账户资金充值")]
        [Translation(LanguageEnum.sk, "Flexibilná rezervácia peňazí na účet pre účtovanie")]
        FH = 0,
        /// <summary>
        /// Has value 1. Adding a setting needs a new explicit value so these two keep their
        /// numbers.
        /// </summary>
        [Translation(LanguageEnum.ru, "Остаток за зарядку зачислять на счет")]
        [Translation(LanguageEnum.en, "Rest of money for charging to account")]
        [Translation(LanguageEnum.fr, "Reste de l'argent pour la charge sur le compte")]
        [Translation(LanguageEnum.pt, "Restante de dinheiro para cobrança na conta")]
        [Translation(LanguageEnum.uk, "Залишок за зарядку зараховувати на рахунок")]
        [Translation(LanguageEnum.de, "Rest des Geldes für die Belastung des Kontos")]
        [Translation(LanguageEnum.zh, "余款用于记入帐户")]
        [Translation(LanguageEnum.sk, "Zostatok za nabíjanie je pripísaný na účet")]
        RM = 1,
    }
}
