/*
 * Defines the shared vocabulary for charging stations and their ports: station and port states,
 * supply kind, tariff basis, connector type and the commands a port can receive. Most members
 * carry Translation attributes that pair a LanguageEnum value with display text in eight
 * languages. Connector types instead use a single label with no language. Every enum except the
 * command enum gives its members explicit integer values, so each name keeps its number whatever
 * order the members are written in.
 */
using System;

namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// Station-level state with four members numbered 0 to 3. A station value left at its default
    /// reads as Available, because that member is 0.
    /// </summary>
    public enum StationStatusEnum
    {
        [Translation(LanguageEnum.ru, "Доступна")]
        [Translation(LanguageEnum.en, "Available")]
        [Translation(LanguageEnum.fr, "Disponible")]
        [Translation(LanguageEnum.pt, "Acessível")]
        [Translation(LanguageEnum.uk, "Доступна")]
        [Translation(LanguageEnum.de, "Verfügbar")]
        [Translation(LanguageEnum.zh, "可得到")]
        [Translation(LanguageEnum.sk, "Dostupné")]
        Available = 0,
        [Translation(LanguageEnum.ru, "Отключено")]
        [Translation(LanguageEnum.en, "Disconnected")]
        [Translation(LanguageEnum.fr, "Débranché")]
        [Translation(LanguageEnum.pt, "Desconectado")]
        [Translation(LanguageEnum.uk, "Відключено")]
        [Translation(LanguageEnum.de, "Getrennt")]
        [Translation(LanguageEnum.zh, "断开的")]
        [Translation(LanguageEnum.sk, "Vypnuté")]
        Disconnected = 1,
        /// <summary>
        /// Shares its texts with PortStatusEnum.Construction except for the sk wording, but the two
        /// are separate types with different numbers (2 here, 5 for ports). Casting one enum to the
        /// other by integer value therefore does not keep the meaning.
        /// </summary>
        [Translation(LanguageEnum.ru, "Ремонт/Строительство")]
        [Translation(LanguageEnum.en, "Under construction")]
        [Translation(LanguageEnum.fr, "En construction")]
        [Translation(LanguageEnum.pt, "Em construção")]
        [Translation(LanguageEnum.uk, "Ремонт/Будівництво")]
        [Translation(LanguageEnum.de, "Im Bau")]
        [Translation(LanguageEnum.zh, "正在施工🚧")]
        [Translation(LanguageEnum.sk, "Oprava/ údržba")]
        Construction = 2,
        /// <summary>
        /// The member is named Unknown but its English label is "Offline", so UI text and code
        /// names differ. Search by member name when tracing where this state is set.
        /// </summary>
        [Translation(LanguageEnum.ru, "Нет связи")]
        [Translation(LanguageEnum.en, "Offline")]
        [Translation(LanguageEnum.fr, "Pas de connection")]
        [Translation(LanguageEnum.pt, "Desligado")]
        [Translation(LanguageEnum.uk, "Немає зв'язку")]
        [Translation(LanguageEnum.de, "Offline")]
        [Translation(LanguageEnum.zh, "离线")]
        [Translation(LanguageEnum.sk, "Bez spojenia")]
        Unknown = 3
    }

    /// <summary>
    /// Port-level state with fourteen members numbered 0 to 13 without gaps. The numbers overlap
    /// StationStatusEnum's 0 to 3 but mean different things: 1 is Disconnected for a station and
    /// CablePlugged for a port, so a raw integer is meaningless without knowing which enum it came
    /// from.
    /// </summary>
    public enum PortStatusEnum
    {
        [Translation(LanguageEnum.ru, "Свободный")]
        [Translation(LanguageEnum.en, "Available")]
        [Translation(LanguageEnum.fr, "Disponible")]
        [Translation(LanguageEnum.pt, "Acessível")]
        [Translation(LanguageEnum.uk, "Вiльний")]
        [Translation(LanguageEnum.de, "Verfügbar")]
        [Translation(LanguageEnum.zh, "可得到")]
        [Translation(LanguageEnum.sk, "Zadarmo")]
        Available = 0,
        [Translation(LanguageEnum.ru, "Кабель вставлен")]
        [Translation(LanguageEnum.en, "Cable plugged")]
        [Translation(LanguageEnum.fr, "Câble inséré")]
        [Translation(LanguageEnum.pt, "Cabo conectado")]
        [Translation(LanguageEnum.uk, "Кабель вставлений")]
        [Translation(LanguageEnum.de, "Kabel eingesteckt")]
        [Translation(LanguageEnum.zh, "电缆已插入")]
        [Translation(LanguageEnum.sk, "Vložený kábel")]
        CablePlugged = 1,
        [Translation(LanguageEnum.ru, "Занят")]
        [Translation(LanguageEnum.en, "Occupied")]
        [Translation(LanguageEnum.fr, "Occupé")]
        [Translation(LanguageEnum.pt, "Ocupado")]
        [Translation(LanguageEnum.uk, "Зайнятий")]
        [Translation(LanguageEnum.de, "Belegt")]
        [Translation(LanguageEnum.zh, "占据")]
        [Translation(LanguageEnum.sk, "Zaneprázdnené")]
        Occupied = 2,
        [Translation(LanguageEnum.ru, "Зарезервированный")]
        [Translation(LanguageEnum.en, "Reserved")]
        [Translation(LanguageEnum.fr, "Réservé")]
        [Translation(LanguageEnum.pt, "Reservado")]
        [Translation(LanguageEnum.uk, "Зарезервований")]
        [Translation(LanguageEnum.de, "Reserviert")]
        [Translation(LanguageEnum.zh, "保留的")]
        [Translation(LanguageEnum.sk, "Rezervované")]
        Reserved = 3,
        [Translation(LanguageEnum.ru, "Нет питания")]
        [Translation(LanguageEnum.en, "No power")]
        [Translation(LanguageEnum.fr, "Aucune puissance")]
        [Translation(LanguageEnum.pt, "Nenhum poder")]
        [Translation(LanguageEnum.uk, "Немає напруги")]
        [Translation(LanguageEnum.de, "Keine Energie")]
        [Translation(LanguageEnum.zh, "没有力量")]
        [Translation(LanguageEnum.sk, "Vybité")]
        NoPower = 4,
        [Translation(LanguageEnum.ru, "Ремонт/Строительство")]
        [Translation(LanguageEnum.en, "Under construction")]
        [Translation(LanguageEnum.fr, "En construction")]
        [Translation(LanguageEnum.pt, "Em construção")]
        [Translation(LanguageEnum.uk, "Ремонт/Будівництво")]
        [Translation(LanguageEnum.de, "Im Bau")]
        [Translation(LanguageEnum.zh, "正在施工🚧")]
        [Translation(LanguageEnum.sk, "Oprava/rekonštrúkcia")]
        Construction = 5,
        [Translation(LanguageEnum.ru, "Сервисное обслуживание")]
        [Translation(LanguageEnum.en, "Service maintenance")]
        [Translation(LanguageEnum.fr, "Entretien des services")]
        [Translation(LanguageEnum.pt, "Serviço de manutenção")]
        [Translation(LanguageEnum.uk, "Сервісне обслуговування")]
        [Translation(LanguageEnum.de, "Service-Wartung")]
        [Translation(LanguageEnum.zh, "服务维护")]
        [Translation(LanguageEnum.sk, "Servisná údržba")]
        Maintenance = 6,
        [Translation(LanguageEnum.ru, "Аварийный стоп")]
        [Translation(LanguageEnum.en, "Emergency stop")]
        [Translation(LanguageEnum.fr, "Arrêt d'urgence")]
        [Translation(LanguageEnum.pt, "Parada de emergência")]
        [Translation(LanguageEnum.uk, "Аварійний стоп")]
        [Translation(LanguageEnum.de, "Nothalt")]
        [Translation(LanguageEnum.zh, "紧急停止")]
        [Translation(LanguageEnum.sk, "Núdzové zastávenie")]
        EmergencyStop = 7,
        /// <summary>
        /// Its ru label is the same text as StationStatusEnum.Disconnected, so Russian output alone
        /// cannot tell a disabled port from a disconnected station.
        /// </summary>
        [Translation(LanguageEnum.ru, "Отключено")]
        [Translation(LanguageEnum.en, "Disabled")]
        [Translation(LanguageEnum.fr, "Désactivé")]
        [Translation(LanguageEnum.pt, "Desativado")]
        [Translation(LanguageEnum.uk, "Вимкнено")]
        [Translation(LanguageEnum.de, "Behindert")]
        [Translation(LanguageEnum.zh, "残")]
        [Translation(LanguageEnum.sk, "Vypnuté")]
        Disabled = 8,
        /// <summary>
        /// Failed (9) and EquipmentFault (10) are distinct values with distinct labels, so a check
        /// for one value does not match the other.
        /// </summary>
        [Translation(LanguageEnum.ru, "Ошибка")]
        [Translation(LanguageEnum.en, "Failure")]
        [Translation(LanguageEnum.fr, "Échec")]
        [Translation(LanguageEnum.pt, "Falha")]
        [Translation(LanguageEnum.uk, "Помилка")]
        [Translation(LanguageEnum.de, "Mislukking")]
        [Translation(LanguageEnum.zh, "失败")]
        [Translation(LanguageEnum.sk, "Chyba")]
        Failed = 9,
        [Translation(LanguageEnum.ru, "Отказ/ошибка оборудования")]
        [Translation(LanguageEnum.en, "Equipment fault")]
        [Translation(LanguageEnum.fr, "Défaut de l'équipement")]
        [Translation(LanguageEnum.pt, "Falha de equipamento")]
        [Translation(LanguageEnum.uk, "Відмова/помилка обладнання")]
        [Translation(LanguageEnum.de, "Gerätefehler")]
        [Translation(LanguageEnum.zh, "设备故障")]
        [Translation(LanguageEnum.sk, "Porucha/chyba hardvéru")]
        EquipmentFault = 10,
        [Translation(LanguageEnum.ru, "Зарядка завершена")]
        [Translation(LanguageEnum.en, "Charging complete")]
        [Translation(LanguageEnum.fr, "Chargement terminé")]
        [Translation(LanguageEnum.pt, "Carregamento completo")]
        [Translation(LanguageEnum.uk, "Зарядка завершена")]
        [Translation(LanguageEnum.de, "Laden abgeschlossen")]
        [Translation(LanguageEnum.zh, "充电完成")]
        [Translation(LanguageEnum.sk, "Nabíjanie dokončené")]
        ChargingDone = 11,
        [Translation(LanguageEnum.ru, "Обновление прошивки")]
        [Translation(LanguageEnum.en, "Firmware update")]
        [Translation(LanguageEnum.fr, "Mise à jour du firmware")]
        [Translation(LanguageEnum.pt, "Atualização de Firmware")]
        [Translation(LanguageEnum.uk, "Оновлення мікропрограми")]
        [Translation(LanguageEnum.de, "Firmware Update")]
        [Translation(LanguageEnum.zh, "固件升级")]
        [Translation(LanguageEnum.sk, "Aktualizácia prográmov")]
        Updating = 12,
        /// <summary>
        /// Closes the range at 13 and reuses the station Unknown texts, so both enums show the same
        /// "Offline" label.
        /// </summary>
        [Translation(LanguageEnum.ru, "Нет связи")]
        [Translation(LanguageEnum.en, "Offline")]
        [Translation(LanguageEnum.fr, "Pas de connection")]
        [Translation(LanguageEnum.pt, "Desligado")]
        [Translation(LanguageEnum.uk, "Немає зв'язку")]
        [Translation(LanguageEnum.de, "Offline")]
        [Translation(LanguageEnum.zh, "离线")]
        [Translation(LanguageEnum.sk, "Bez spojenia")]
        Unknown = 13
    }

    /// <summary>
    /// На сколько быстро выбранная колонка может заряжать машину
    /// </summary>
    public enum PowerSupplyEnum
    {
        /// <summary>
        /// AC1 is 0, so a PowerSupplyEnum left at its default reads as single-phase AC rather than
        /// as unset.
        /// </summary>
        [Translation(LanguageEnum.ru, "Однофазный (AC)")]
        [Translation(LanguageEnum.en, "Single Phase (AC)")]
        [Translation(LanguageEnum.fr, "Monophasé (AC)")]
        [Translation(LanguageEnum.pt, "Uma fase (AC)")]
        [Translation(LanguageEnum.uk, "Однофазний (AC)")]
        [Translation(LanguageEnum.de, "Einphasig (AC)")]
        [Translation(LanguageEnum.zh, "单相（AC）")]
        [Translation(LanguageEnum.sk, "Jednofázový (AC)")]
        AC1 = 0,
        [Translation(LanguageEnum.ru, "Трехфазный (AC)")]
        [Translation(LanguageEnum.en, "Three Phases (AC)")]
        [Translation(LanguageEnum.fr, "Triphasé (AC)")]
        [Translation(LanguageEnum.pt, "Três fases (AC)")]
        [Translation(LanguageEnum.uk, "Трифазний (AC)")]
        [Translation(LanguageEnum.de, "Dreiphasig (AC)")]
        [Translation(LanguageEnum.zh, "三相（AC）")]
        [Translation(LanguageEnum.sk, "Trojfázový (AC)")]
        AC3 = 1,
        [Translation(LanguageEnum.ru, "Постоянный ток (DC)")]
        [Translation(LanguageEnum.en, "Direct Current (DC)")]
        [Translation(LanguageEnum.fr, "Courant continu (DC)")]
        [Translation(LanguageEnum.pt, "Corrente Contínua (DC)")]
        [Translation(LanguageEnum.uk, "Постійний струм (DC)")]
        [Translation(LanguageEnum.de, "Gleichstrom (DC)")]
        [Translation(LanguageEnum.zh, "直流电（DC）")]
        [Translation(LanguageEnum.sk, "Jednosmerný prúd (DC)")]
        DC = 2,
    }

    /// <summary>
    /// Варианты тарификации зарядки
    /// </summary>
    public enum PriceTypeEnum
    {
        /// <summary>
        /// PerHour is 0, so an unset tariff type reads as hourly.
        /// </summary>
        [Translation(LanguageEnum.ru, "Цена в час")]
        [Translation(LanguageEnum.en, "Price per hour")]
        [Translation(LanguageEnum.fr, "Prix à l'heure")]
        [Translation(LanguageEnum.pt, "Preço por hora")]
        [Translation(LanguageEnum.uk, "Ціна за годину")]
        [Translation(LanguageEnum.de, "Preis pro Stunde")]
        [Translation(LanguageEnum.zh, "每小时价格")]
        [Translation(LanguageEnum.sk, "Cena za hodinu")]
        PerHour = 0,
        [Translation(LanguageEnum.ru, "Цена за минуту")]
        [Translation(LanguageEnum.en, "Price per minute")]
        [Translation(LanguageEnum.fr, "Prix à la minute")]
        [Translation(LanguageEnum.pt, "Preço por minuto")]
        [Translation(LanguageEnum.uk, "Ціна за хвилину")]
        [Translation(LanguageEnum.de, "Preis pro Minute")]
        [Translation(LanguageEnum.zh, "每分钟价格")]
        [Translation(LanguageEnum.sk, "Cena za minútu")]
        PerMinute = 1,
        /// <summary>
        /// The PerKWh label names the unit as 1 KWh, so a price under this member is for one
        /// kilowatt-hour.
        /// </summary>
        [Translation(LanguageEnum.ru, "Цена за 1 кВтч")]
        [Translation(LanguageEnum.en, "Price per 1 KWh")]
        [Translation(LanguageEnum.fr, "Prix pour 1 KWh")]
        [Translation(LanguageEnum.pt, "Preço por 1 KWh")]
        [Translation(LanguageEnum.uk, "Ціна за 1 кВт*год")]
        [Translation(LanguageEnum.de, "Preis pro 1 KWh")]
        [Translation(LanguageEnum.zh, "价格每 1 KWh")]
        [Translation(LanguageEnum.sk, "Cena za 1 kWh")]
        PerKWh = 2,
    }

    /// <summary>
    /// Connector types labelled with the one-argument Translation form, a single text with no
    /// language attached. Members run from 0 to 12.
    /// </summary>
    public enum PortTypeEnum
    {
        [Translation("SAE Combo CCS")]
        CCS = 0,
        /// <summary>
        /// CHAdeMO is the only member of this enum with no Translation attribute.
        /// </summary>
        CHAdeMO = 1,
        [Translation("GB/T 20234")]
        GBT = 2,
        [Translation("EV Plug (J1772)")]
        J1772 = 3,
        [Translation("Nema 14-50")]
        Nema1450 = 4,
        [Translation("Nema 515")]
        Nema515 = 5,
        [Translation("Nema 520")]
        Nema520 = 6,
        [Translation("Shuko (220V, 16A)")]
        Shuko = 7,
        [Translation("Tesla Supercharger")]
        TeslaSuper = 8,
        [Translation("Mennekes (Type 2)")]
        Type2 = 9,
        [Translation("EV Plug (Type 3)")]
        Type3 = 10,
        /// <summary>
        /// Combined connectors such as J1772AndType2 (11) and CHAdeMO_GB_T (12) are values of their
        /// own. A check for J1772 (3) or Type2 (9) by equality does not match them.
        /// </summary>
        [Translation("EV Plug (J1772) + Mennekes (Type 2)")]
        J1772AndType2 = 11,
        [Translation("CHAdeMO/GB/T")]
        CHAdeMO_GB_T = 12,
    }

    /// <summary>
    /// No explicit values, so the compiler numbers members by position, Restart 0 through SetConfig
    /// 7. Inserting or reordering a member shifts the numbers of all members after it, unlike the
    /// other enums here. None of its members carries a Translation attribute.
    /// </summary>
    public enum PortCommandEnum
    {
        Restart,
        Reset,
        Enable,
        Disable,
        Lock,
        Unlock,
        UpdateFirmware,
        SetConfig
    }
}
