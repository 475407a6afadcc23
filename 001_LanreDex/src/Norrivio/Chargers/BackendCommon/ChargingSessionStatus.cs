/*
 * Declares the payment-side vocabulary: payment states, kinds of money movement, the kind of
 * identification token, and a small struct that bundles the data for starting a charging session.
 * Enum members have explicit values, and most carry Translation attributes that pair a
 * LanguageEnum with display text. The struct is a plain value type with public fields and no
 * behavior.
 */
namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// Twelve states numbered 0 to 11. Unknown is 0, so a status that was never assigned reads as
    /// Unknown rather than as any real payment state.
    /// </summary>
    public enum PaymentStatusEnum
    {
        [Translation(LanguageEnum.ru, "Неизвестный")]
        [Translation(LanguageEnum.en, "Unknown")]
        [Translation(LanguageEnum.fr, "Inconnue")]
        [Translation(LanguageEnum.pt, "Desconhecido")]
        [Translation(LanguageEnum.uk, "Невідомий")]
        [Translation(LanguageEnum.de, "Unbekannte")]
        [Translation(LanguageEnum.zh, "未知")]
        [Translation(LanguageEnum.sk, "Neznáme")]
        Unknown = 0,
        /// <summary>
        /// Member names and labels use different wording. NeedToHold and Holded are shown as "Need
        /// to reserve" and "Reserved", and NeedToReverse and Reversed as "Need to return" and
        /// "Returned", so search by member name rather than by display text.
        /// </summary>
        [Translation(LanguageEnum.ru, "Необходимо зарезервировать")]
        [Translation(LanguageEnum.en, "Need to reserve")]
        [Translation(LanguageEnum.fr, "Besoin de réserver")]
        [Translation(LanguageEnum.pt, "Precisa reservar")]
        [Translation(LanguageEnum.uk, "Потрібно зарезервувати")]
        [Translation(LanguageEnum.de, "Müssen reservieren")]
        [Translation(LanguageEnum.zh, "需要保留")]
        [Translation(LanguageEnum.sk, "Vyžaduje sa rezervácia")]
        NeedToHold = 1,
        [Translation(LanguageEnum.ru, "Необходимо оплатить")]
        [Translation(LanguageEnum.en, "Need to pay")]
        [Translation(LanguageEnum.fr, "Besoin de payer")]
        [Translation(LanguageEnum.pt, "Precisa pagar")]
        [Translation(LanguageEnum.uk, "Необхідно сплатити")]
        [Translation(LanguageEnum.de, "Muss bezahlen")]
        [Translation(LanguageEnum.zh, "需要付钱")]
        [Translation(LanguageEnum.sk, "Nutné zaplatiť")]
        NeedToPay = 2,
        [Translation(LanguageEnum.ru, "Необходимо вернуть")]
        [Translation(LanguageEnum.en, "Need to return")]
        [Translation(LanguageEnum.fr, "Besoin de revenir")]
        [Translation(LanguageEnum.pt, "Precisa devolver")]
        [Translation(LanguageEnum.uk, "Необхідно повернути")]
        [Translation(LanguageEnum.de, "Muss zurückkehren")]
        [Translation(LanguageEnum.zh, "需要退货")]
        [Translation(LanguageEnum.sk, "Nutné vrátiť")]
        NeedToReverse = 3,
        [Translation(LanguageEnum.ru, "Оплачено")]
        [Translation(LanguageEnum.en, "Paid")]
        [Translation(LanguageEnum.fr, "Payé")]
        [Translation(LanguageEnum.pt, "Pago")]
        [Translation(LanguageEnum.uk, "Сплачено")]
        [Translation(LanguageEnum.de, "Bezahlt")]
        [Translation(LanguageEnum.zh, "付费")]
        [Translation(LanguageEnum.sk, "Zaplatené")]
        Paid = 4,
        [Translation(LanguageEnum.ru, "Зарезервировано")]
        [Translation(LanguageEnum.en, "Reserved")]
        [Translation(LanguageEnum.fr, "Réservé")]
        [Translation(LanguageEnum.pt, "Reservado")]
        [Translation(LanguageEnum.uk, "Зарезервовано")]
        [Translation(LanguageEnum.de, "Reserviert")]
        [Translation(LanguageEnum.zh, "保留的")]
        [Translation(LanguageEnum.sk, "Rezervované")]
        Holded = 5,
        [Translation(LanguageEnum.ru, "Возвращено")]
        [Translation(LanguageEnum.en, "Returned")]
        [Translation(LanguageEnum.fr, "Revenu")]
        [Translation(LanguageEnum.pt, "Retornou")]
        [Translation(LanguageEnum.uk, "Повернено")]
        [Translation(LanguageEnum.de, "Zurückgegeben")]
        [Translation(LanguageEnum.zh, "回")]
        [Translation(LanguageEnum.sk, "Vrátené")]
        Reversed = 6,
        [Translation(LanguageEnum.ru, "Ошибка")]
        [Translation(LanguageEnum.en, "Error")]
        [Translation(LanguageEnum.fr, "Erreur")]
        [Translation(LanguageEnum.pt, "Erro")]
        [Translation(LanguageEnum.uk, "Помилка")]
        [Translation(LanguageEnum.de, "Fehler")]
        [Translation(LanguageEnum.zh, "错误")]
        [Translation(LanguageEnum.sk, "Chyba")]
        Error = 7,
        /// <summary>
        /// Test (8), Verify (9) and Wait (10) are ordinary values of the same enum. Nothing in the
        /// type sets them apart from settled states such as Paid (4).
        /// </summary>
        [Translation(LanguageEnum.ru, "Тест")]
        [Translation(LanguageEnum.en, "Test")]
        [Translation(LanguageEnum.fr, "Test")]
        [Translation(LanguageEnum.pt, "Teste")]
        [Translation(LanguageEnum.uk, "Тест")]
        [Translation(LanguageEnum.de, "Prüfung")]
        [Translation(LanguageEnum.zh, "测试")]
        [Translation(LanguageEnum.sk, "Test")]
        Test = 8,
        [Translation(LanguageEnum.ru, "Верификация")]
        [Translation(LanguageEnum.en, "Verify")]
        [Translation(LanguageEnum.fr, "Vérifier")]
        [Translation(LanguageEnum.pt, "Verificar")]
        [Translation(LanguageEnum.uk, "Верифікація")]
        [Translation(LanguageEnum.de, "Überprüfen")]
        [Translation(LanguageEnum.zh, "校验")]
        [Translation(LanguageEnum.sk, "Overenie")]
        Verify = 9,
        [Translation(LanguageEnum.ru, "Ожидание")]
        [Translation(LanguageEnum.en, "Wait")]
        [Translation(LanguageEnum.fr, "Attendez")]
        [Translation(LanguageEnum.pt, "Esperar")]
        [Translation(LanguageEnum.uk, "Очікування")]
        [Translation(LanguageEnum.de, "Warten")]
        [Translation(LanguageEnum.zh, "等待")]
        [Translation(LanguageEnum.sk, "Očakávanie")]
        Wait = 10,
        [Translation(LanguageEnum.ru, "Не оплачено")]
        [Translation(LanguageEnum.en, "Unpaid")]
        [Translation(LanguageEnum.fr, "Non payé")]
        [Translation(LanguageEnum.pt, "Não pago")]
        [Translation(LanguageEnum.uk, "Не сплачено")]
        [Translation(LanguageEnum.de, "Unbezahlt")]
        [Translation(LanguageEnum.zh, "未付")]
        Unpaid = 11
    }

    /// <summary>
    /// Kind of money movement, numbered 0 to 6. Spending is 0, so an unset type reads as a payment,
    /// and its English label is "Payment", not "Spending".
    /// </summary>
    public enum PaymentTypeEnum
    {
        [Translation(LanguageEnum.ru, "Оплата")]
        [Translation(LanguageEnum.en, "Payment")]
        [Translation(LanguageEnum.fr, "Paiement")]
        [Translation(LanguageEnum.pt, "Pagamento")]
        [Translation(LanguageEnum.uk, "Оплата")]
        [Translation(LanguageEnum.de, "Zahlung")]
        [Translation(LanguageEnum.zh, "付款")]
        [Translation(LanguageEnum.sk, "Platba")]
        Spending = 0,
        [Translation(LanguageEnum.ru, "Пополнение")]
        [Translation(LanguageEnum.en, "Add funds")]
        [Translation(LanguageEnum.fr, "Réapprovisionnement")]
        [Translation(LanguageEnum.pt, "Adicionar fundos")]
        [Translation(LanguageEnum.uk, "Поповнення")]
        [Translation(LanguageEnum.de, "Nachschub")]
        [Translation(LanguageEnum.zh, "增加资金")]
        [Translation(LanguageEnum.sk, "Doplnenie")]
        AddFunds = 1,
        [Translation(LanguageEnum.ru, "Вывод средств")]
        [Translation(LanguageEnum.en, "Withdraw funds")]
        [Translation(LanguageEnum.fr, "Retirer des fonds")]
        [Translation(LanguageEnum.pt, "Retirar fundos")]
        [Translation(LanguageEnum.uk, "Виведення коштів")]
        [Translation(LanguageEnum.de, "Auszahlungen")]
        [Translation(LanguageEnum.zh, "提款")]
        [Translation(LanguageEnum.sk, "Výbery")]
        WithdrawFunds = 2,
        [Translation(LanguageEnum.ru, "Внутренний перевод")]
        [Translation(LanguageEnum.en, "Internal transfer")]
        [Translation(LanguageEnum.fr, "Transfert interne")]
        [Translation(LanguageEnum.pt, "Transferência interna")]
        [Translation(LanguageEnum.uk, "Внутрішній переказ")]
        [Translation(LanguageEnum.de, "Interner Transfer")]
        [Translation(LanguageEnum.zh, "内部转移")]
        [Translation(LanguageEnum.sk, "Vnutorný prevod")]
        Internal = 3,
        [Translation(LanguageEnum.ru, "Обмен валют")]
        [Translation(LanguageEnum.en, "Currency exchange")]
        [Translation(LanguageEnum.fr, "Échange de devises")]
        [Translation(LanguageEnum.pt, "Câmbio monetário")]
        [Translation(LanguageEnum.uk, "Обмін валюти")]
        [Translation(LanguageEnum.de, "Geldwechsel")]
        [Translation(LanguageEnum.zh, "货币兑换")]
        [Translation(LanguageEnum.sk, "Zmenáreň")]
        Exchange = 4,
        /// <summary>
        /// FixAddingFunds (5) and FixWithdrawing (6) are values of their own, not a flag on
        /// AddFunds (1) or WithdrawFunds (2). A filter on 1 or 2 alone therefore does not include
        /// corrections.
        /// </summary>
        [Translation(LanguageEnum.ru, "Корректировка пополнения")]
        [Translation(LanguageEnum.en, "Correction of adding funds")]
        [Translation(LanguageEnum.fr, "Ajustement de la reconstitution")]
        [Translation(LanguageEnum.pt, "Ajuste de reabastecimento da conta")]
        [Translation(LanguageEnum.uk, "Корекція поповнення")]
        [Translation(LanguageEnum.de, "Kontoauffüllungsanpassung")]
        [Translation(LanguageEnum.zh, "账户补货调整")]
        FixAddingFunds = 5,
        [Translation(LanguageEnum.ru, "Корректировка списания")]
        [Translation(LanguageEnum.en, "Correction of withdrawing")]
        [Translation(LanguageEnum.fr, "Correction du retrait")]
        [Translation(LanguageEnum.pt, "Correção de retirada")]
        [Translation(LanguageEnum.uk, "Корекція списання")]
        [Translation(LanguageEnum.de, "Entzug beheben")]
        [Translation(LanguageEnum.zh, "核销调整")]
        FixWithdrawing = 6
    }

    /// <summary>
    /// Undefined is 0 and has no Translation attribute, while RFID and PnC use the single-text
    /// form. A default RfidType is therefore Undefined.
    /// </summary>
    public enum RfidType
    {
        Undefined = 0,
        [Translation("RFID")]
        RFID = 1,
        [Translation("Plug & Charge")]
        PnC = 2,
    }

    /// <summary>
    /// Value type, so assignment copies all three fields. An instance left at its default has
    /// ChargingSessionId 0 and both strings null.
    /// </summary>
    public struct StartChargingSessionData
    {
        public long ChargingSessionId;
        /// <summary>
        /// PaymentService and PaymentString are free strings. The type places no rule on their
        /// content or on how they must match each other.
        /// </summary>
        public string PaymentService;
        public string PaymentString;
    }
}
