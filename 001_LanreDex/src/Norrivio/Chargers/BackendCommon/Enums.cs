/*
 * Declares enumerations for charging levels, languages, currencies, idle reasons, session states,
 * front ends, payment services, customer types, notifications and countries, and tags members with
 * display texts through Translation attributes. The attribute is used in two forms: a LanguageEnum
 * value plus text, or a text alone with no language. Most members carry several language-keyed
 * attributes, some carry one language-free text, and a few carry none. No member sets an explicit
 * value, so every number comes from declaration order starting at zero. A number stored for a
 * member keeps its meaning only while that order stays fixed.
 */
namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Three levels valued 0, 1 and 2 by declaration order, so a default-initialised field holds
	/// Normal. Each level has one attribute for each of the eight LanguageEnum members. A language
	/// added to LanguageEnum has no attribute on these members until one is written here.
	/// </summary>
	public enum LevelEnum
	{
		[Translation(LanguageEnum.ru, "Обычная зарядка")]
		[Translation(LanguageEnum.en, "Normal charging")]
		[Translation(LanguageEnum.fr, "Charge normale")]
		[Translation(LanguageEnum.pt, "Carregamento normal")]
		[Translation(LanguageEnum.uk, "Звичайне заряджання")]
		[Translation(LanguageEnum.de, "Normales Aufladen")]
		[Translation(LanguageEnum.zh, "正常充电")]
		[Translation(LanguageEnum.sk, "Normálne nabíjanie")]
		Normal, // 0
		[Translation(LanguageEnum.ru, "Быстрая зарядка")]
		[Translation(LanguageEnum.en, "Fast charging")]
		[Translation(LanguageEnum.fr, "Charge rapide")]
		[Translation(LanguageEnum.pt, "Carregamento rápido")]
		[Translation(LanguageEnum.uk, "Швидке заряджання")]
		[Translation(LanguageEnum.de, "Schnellladung")]
		[Translation(LanguageEnum.zh, "快速充电")]
		[Translation(LanguageEnum.sk, "Rychlé nabíjanie")]
		FastCharging,
		[Translation(LanguageEnum.ru, "Суперзарядка")]
		[Translation(LanguageEnum.en, "Supercharging")]
		[Translation(LanguageEnum.fr, "Suralimentation")]
		[Translation(LanguageEnum.pt, "Super carregando")]
		[Translation(LanguageEnum.uk, "Суперзарядка")]
		[Translation(LanguageEnum.de, "Superladung")]
		[Translation(LanguageEnum.zh, "增压")]
		[Translation(LanguageEnum.sk, "Super nabíjanie")]
		SuperCharging,
	}

	/// <summary>
	/// The members' own attributes use this enum's values as keys. C# allows this because enum
	/// members are compile-time constants and so are valid attribute arguments. Each language has
	/// one attribute per language, its own included; for example de reads Deutsch under de and
	/// German under en.
	/// </summary>
	public enum LanguageEnum
	{
		/// <summary>
		/// de is declared first and so is 0, which means a default-initialised LanguageEnum field
		/// holds de, not en.
		/// </summary>
		[Translation(LanguageEnum.ru, "Немецкий")]
		[Translation(LanguageEnum.en, "German")]
		[Translation(LanguageEnum.fr, "Allemande")]
		[Translation(LanguageEnum.pt, "Alemão")]
		[Translation(LanguageEnum.uk, "Німецький")]
		[Translation(LanguageEnum.de, "Deutsch")]
		[Translation(LanguageEnum.zh, "德语")]
		[Translation(LanguageEnum.sk, "Nemecký")]
		de,
		[Translation(LanguageEnum.ru, "Английский")]
		[Translation(LanguageEnum.en, "English")]
		[Translation(LanguageEnum.fr, "Anglaise")]
		[Translation(LanguageEnum.pt, "Inglês")]
		[Translation(LanguageEnum.uk, "Англійська")]
		[Translation(LanguageEnum.de, "Englisch")]
		[Translation(LanguageEnum.zh, "英语")]
		[Translation(LanguageEnum.sk, "Angličtina")]
		en,
		[Translation(LanguageEnum.ru, "Французский")]
		[Translation(LanguageEnum.en, "French")]
		[Translation(LanguageEnum.fr, "Française")]
		[Translation(LanguageEnum.pt, "Francês")]
		[Translation(LanguageEnum.uk, "Французька")]
		[Translation(LanguageEnum.de, "Französisch")]
		[Translation(LanguageEnum.zh, "法语")]
		[Translation(LanguageEnum.sk, "Francúzsky")]
		fr,
		[Translation(LanguageEnum.ru, "Португальский")]
		[Translation(LanguageEnum.en, "Portuguese")]
		[Translation(LanguageEnum.fr, "Portugaise")]
		[Translation(LanguageEnum.pt, "Português")]
		[Translation(LanguageEnum.uk, "Португальська")]
		[Translation(LanguageEnum.de, "Portugiesisch")]
		[Translation(LanguageEnum.zh, "葡萄牙语")]
		[Translation(LanguageEnum.sk, "Portugalčina")]
		pt,
		[Translation(LanguageEnum.ru, "Русский")]
		[Translation(LanguageEnum.en, "Russian")]
		[Translation(LanguageEnum.fr, "Russe")]
		[Translation(LanguageEnum.pt, "Russo")]
		[Translation(LanguageEnum.uk, "Російська")]
		[Translation(LanguageEnum.de, "Russisch")]
		[Translation(LanguageEnum.zh, "俄语")]
		[Translation(LanguageEnum.sk, "Ruský")]
		ru,
		[Translation(LanguageEnum.ru, "Украинский")]
		[Translation(LanguageEnum.en, "Ukrainian")]
		[Translation(LanguageEnum.fr, "Ukrainiene")]
		[Translation(LanguageEnum.pt, "Ucraniano")]
		[Translation(LanguageEnum.uk, "Українська")]
		[Translation(LanguageEnum.de, "Ukrainisch")]
		[Translation(LanguageEnum.zh, "乌克兰")]
		[Translation(LanguageEnum.sk, "Ukrajinčina")]
		uk,
		[Translation(LanguageEnum.ru, "Китайский")]
		[Translation(LanguageEnum.en, "")]
		[Translation(LanguageEnum.fr, "Chinoise")]
		[Translation(LanguageEnum.pt, "Chinês")]
		[Translation(LanguageEnum.uk, "Китайський")]
		[Translation(LanguageEnum.de, "Chinesisch")]
		[Translation(LanguageEnum.zh, "中文")]
		[Translation(LanguageEnum.sk, "Čínsky")]
		zh,
		/// <summary>
		/// sk comes after zh instead of at its alphabetical place between ru and uk. It therefore
		/// takes 7 and leaves de=0 through zh=6 as they are. Placed alphabetically it would take 5
		/// and push uk to 6 and zh to 7, changing what any stored number for those languages means.
		/// </summary>
		[Translation(LanguageEnum.ru, "Словацкий")]
		[Translation(LanguageEnum.en, "Slovak")]
		[Translation(LanguageEnum.fr, "Slovaque")]
		[Translation(LanguageEnum.pt, "Eslovaca")]
		[Translation(LanguageEnum.uk, "Словацька")]
		[Translation(LanguageEnum.de, "Slowakisch")]
		[Translation(LanguageEnum.zh, "斯洛伐克语")]
		[Translation(LanguageEnum.sk, "Slovenčina")]
		sk,
	}

	/// <summary>
	/// Two attribute forms are mixed here. BRL, CAD, EUR and USD each get one symbol given without
	/// a language. BYN, CNY, RUB and UAH get a text per language: a local word for some languages
	/// and the code itself for the rest. Texts are not unique: CAD and USD both show $, and BYN and
	/// RUB both show руб under ru and uk. A display text therefore cannot be mapped back to a
	/// single currency.
	/// </summary>
	public enum CurrencyEnum
	{
		/// <summary>
		/// BRL is 0, so a default-initialised currency field reads BRL.
		/// </summary>
		[Translation("R$")]
		BRL,
		[Translation(LanguageEnum.ru, "руб")]
		[Translation(LanguageEnum.en, "BYN")]
		[Translation(LanguageEnum.fr, "BYN")]
		[Translation(LanguageEnum.pt, "BYN")]
		[Translation(LanguageEnum.uk, "руб")]
		[Translation(LanguageEnum.de, "BYN")]
		[Translation(LanguageEnum.zh, "BYN")]
		BYN,
		[Translation("$")]
		CAD,
		[Translation(LanguageEnum.ru, "юань")]
		[Translation(LanguageEnum.en, "yuan")]
		[Translation(LanguageEnum.fr, "yuan")]
		[Translation(LanguageEnum.pt, "yuan")]
		[Translation(LanguageEnum.uk, "юань")]
		[Translation(LanguageEnum.de, "yuan")]
		[Translation(LanguageEnum.zh, "元")]
		CNY,
		[Translation("€")]
		EUR,
		[Translation(LanguageEnum.ru, "руб")]
		[Translation(LanguageEnum.en, "RUB")]
		[Translation(LanguageEnum.fr, "RUB")]
		[Translation(LanguageEnum.pt, "RUB")]
		[Translation(LanguageEnum.uk, "руб")]
		[Translation(LanguageEnum.de, "RUB")]
		[Translation(LanguageEnum.zh, "RUB")]
		RUB,
		[Translation(LanguageEnum.ru, "грн")]
		[Translation(LanguageEnum.en, "UAH")]
		[Translation(LanguageEnum.fr, "UAH")]
		[Translation(LanguageEnum.pt, "UAH")]
		[Translation(LanguageEnum.uk, "грн")]
		[Translation(LanguageEnum.de, "UAH")]
		[Translation(LanguageEnum.zh, "UAH")]
		UAH,
		/// <summary>
		/// USD is last at 7, and the members run in alphabetical order of their names. A currency
		/// inserted at its alphabetical place would renumber every member after it.
		/// </summary>
		[Translation("$")]
		USD,
	}

	/// <summary>
	/// Two reasons, LowCurrent=0 and PortOccupied=1, each with a single text passed without a
	/// language. This differs from SessionIdle in ChargingSessionStatusEnum, which has a text per
	/// language.
	/// </summary>
	public enum IdleReasonEnum
	{
		[Translation("Low current")]
		LowCurrent,
		[Translation("Port is occupied")]
		PortOccupied,
	}

	/// <summary>
	/// Session states numbered by declaration order; the trailing comments record 0 to 10 for the
	/// first eleven. Inserting a state anywhere but after SessionIdle would shift every later value
	/// and leave those comments wrong. It would also change what any stored status number means.
	/// </summary>
	public enum ChargingSessionStatusEnum
	{
		/// <summary>
		/// SessionStart is 0, so a default-initialised or never-assigned status field reads as
		/// SessionStart rather than Unknown.
		/// </summary>
		[Translation(LanguageEnum.ru, "Ожидание платежа")]
		[Translation(LanguageEnum.en, "Waiting for payment")]
		[Translation(LanguageEnum.fr, "En attente de paiement")]
		[Translation(LanguageEnum.pt, "À espera de pagamento")]
		[Translation(LanguageEnum.uk, "Очікування платежу")]
		[Translation(LanguageEnum.de, "Warte auf Zahlung")]
		[Translation(LanguageEnum.zh, "等待付款")]
		[Translation(LanguageEnum.sk, "Čaká sa na platbu")]
		SessionStart, //0
		[Translation(LanguageEnum.ru, "Оплата зарезервирована")]
		[Translation(LanguageEnum.en, "Payment is reserved")]
		[Translation(LanguageEnum.fr, "Le paiement est réservé")]
		[Translation(LanguageEnum.pt, "O pagamento está reservado")]
		[Translation(LanguageEnum.uk, "Оплата зарезервована")]
		[Translation(LanguageEnum.de, "Die Zahlung ist reserviert")]
		[Translation(LanguageEnum.zh, "付款是保留的")]
		[Translation(LanguageEnum.sk, "Pladba je uskutočnená")]
		PaymentHolded, //1
		[Translation(LanguageEnum.ru, "Резервирование активно")]
		[Translation(LanguageEnum.en, "Reservation is active")]
		[Translation(LanguageEnum.fr, "La réservation est active")]
		[Translation(LanguageEnum.pt, "A reserva está ativa")]
		[Translation(LanguageEnum.uk, "Резервування активно")]
		[Translation(LanguageEnum.de, "Reservierung ist aktiv")]
		[Translation(LanguageEnum.zh, "预订已激活")]
		[Translation(LanguageEnum.sk, "Rezervácia aktívna")]
		ReservationStarted, //2
		[Translation(LanguageEnum.ru, "Резервирование остановлено")]
		[Translation(LanguageEnum.en, "Reservation stopped")]
		[Translation(LanguageEnum.fr, "Réservation arrêtée")]
		[Translation(LanguageEnum.pt, "Reserva interrompida")]
		[Translation(LanguageEnum.uk, "Резервування зупинено")]
		[Translation(LanguageEnum.de, "Reservierung gestoppt")]
		[Translation(LanguageEnum.zh, "预订已停止")]
		[Translation(LanguageEnum.sk, "Rezervácia zastavená")]
		ReservationStopped, //3
		[Translation(LanguageEnum.ru, "Порт для зарядки разблокирован")]
		[Translation(LanguageEnum.en, "Charging port is unblocked")]
		[Translation(LanguageEnum.fr, "Le port de charge est débloqué")]
		[Translation(LanguageEnum.pt, "A porta de carregamento está desbloqueada")]
		[Translation(LanguageEnum.uk, "Порт для зарядки розблоковано")]
		[Translation(LanguageEnum.de, "Ladeanschluss entsperrt")]
		[Translation(LanguageEnum.zh, "充电端口未被阻止")]
		[Translation(LanguageEnum.sk, "Nabíjací port odblokovaný")]
		ChargingUnblocked, //4
		[Translation(LanguageEnum.ru, "Идет процесс зарядки")]
		[Translation(LanguageEnum.en, "Charging in progress")]
		[Translation(LanguageEnum.fr, "Charge en cours")]
		[Translation(LanguageEnum.pt, "Carregamento em andamento")]
		[Translation(LanguageEnum.uk, "Йде процес зарядки")]
		[Translation(LanguageEnum.de, "Ladevorgang läuft")]
		[Translation(LanguageEnum.zh, "正在充电")]
		[Translation(LanguageEnum.sk, "Prebieha nabíjanie")]
		ChargingStarted, //5
		[Translation(LanguageEnum.ru, "Зарядка прервалась")]
		[Translation(LanguageEnum.en, "Charging interrupted")]
		[Translation(LanguageEnum.fr, "Charge interrompue")]
		[Translation(LanguageEnum.pt, "Carregamento interrompido")]
		[Translation(LanguageEnum.uk, "Зарядка перервалася")]
		[Translation(LanguageEnum.de, "Laden unterbrochen")]
		[Translation(LanguageEnum.zh, "充电中断")]
		[Translation(LanguageEnum.sk, "Nabíjanie prerušené")]
		ChargingInterrupted, //6
		[Translation(LanguageEnum.ru, "Зарядка завершена")]
		[Translation(LanguageEnum.en, "Charging complete")]
		[Translation(LanguageEnum.fr, "Chargement terminé")]
		[Translation(LanguageEnum.pt, "Carregamento completo")]
		[Translation(LanguageEnum.uk, "Зарядка завершена")]
		[Translation(LanguageEnum.de, "Laden abgeschlossen")]
		[Translation(LanguageEnum.zh, "充电完成")]
		[Translation(LanguageEnum.sk, "Nabíjanie dokončené")]
		ChargingStopped, //7
		[Translation(LanguageEnum.ru, "Процесс оплаты")]
		[Translation(LanguageEnum.en, "Payment process")]
		[Translation(LanguageEnum.fr, "Processus de paiement")]
		[Translation(LanguageEnum.pt, "Processo de pagamento")]
		[Translation(LanguageEnum.uk, "Процес оплати")]
		[Translation(LanguageEnum.de, "Bezahlvorgang")]
		[Translation(LanguageEnum.zh, "付款流程")]
		[Translation(LanguageEnum.sk, "Platobný proces")]
		PaymentProcess, //8
		[Translation(LanguageEnum.ru, "Сессия закончилась")]
		[Translation(LanguageEnum.en, "Session is done")]
		[Translation(LanguageEnum.fr, "La séance est terminée")]
		[Translation(LanguageEnum.pt, "Sessão concluída")]
		[Translation(LanguageEnum.uk, "Сесія закінчилася")]
		[Translation(LanguageEnum.de, "Sitzung ist beendet")]
		[Translation(LanguageEnum.zh, "会议结束了")]
		[Translation(LanguageEnum.sk, "Proces ukončený")]
		SessionDone, //9
		/// <summary>
		/// Unknown is 10, not 0. A status becomes Unknown only by explicit assignment or by
		/// converting the number 10, never through default initialisation.
		/// </summary>
		[Translation(LanguageEnum.ru, "Неизвестный")]
		[Translation(LanguageEnum.en, "Unknown")]
		[Translation(LanguageEnum.fr, "Inconnue")]
		[Translation(LanguageEnum.pt, "Desconhecido")]
		[Translation(LanguageEnum.uk, "Невідомий")]
		[Translation(LanguageEnum.de, "Unbekannte")]
		[Translation(LanguageEnum.zh, "未知")]
		[Translation(LanguageEnum.sk, "Neznáme")]
		Unknown, //10
		/// <summary>
		/// SessionIdle has no trailing number comment; being declared last gives it 11.
		/// </summary>
		[Translation(LanguageEnum.ru, "Простой")]
		[Translation(LanguageEnum.en, "Idle")]
		[Translation(LanguageEnum.fr, "Inactive")]
		[Translation(LanguageEnum.pt, "Parada")]
		[Translation(LanguageEnum.uk, "Простій")]
		[Translation(LanguageEnum.de, "Leerlauf")]
		[Translation(LanguageEnum.zh, "闲置的")]
		[Translation(LanguageEnum.sk, "Nečinný")]
		SessionIdle,
	}

	/// <summary>
	/// Front ends valued 0 to 6. RFID is 0 and is the only member here with no Translation
	/// attribute, so a default-initialised field holds a member without one. Website and MobileApp
	/// carry per-language texts.
	/// </summary>
	public enum FrontEndEnum
	{
		RFID,
		[Translation(LanguageEnum.ru, "Веб сайт")]
		[Translation(LanguageEnum.en, "Website")]
		[Translation(LanguageEnum.fr, "Site Internet")]
		[Translation(LanguageEnum.pt, "Site")]
		[Translation(LanguageEnum.uk, "Веб сайт")]
		[Translation(LanguageEnum.de, "Webseite")]
		[Translation(LanguageEnum.zh, "网站")]
		[Translation(LanguageEnum.sk, "Webside")]
		Website,
		[Translation(LanguageEnum.ru, "Мобильное приложение")]
		[Translation(LanguageEnum.en, "Mobile application")]
		[Translation(LanguageEnum.fr, "Application mobile")]
		[Translation(LanguageEnum.pt, "Aplicativo móvel")]
		[Translation(LanguageEnum.uk, "Мобільний додаток")]
		[Translation(LanguageEnum.de, "Mobile Applikation")]
		[Translation(LanguageEnum.zh, "移动应用")]
		[Translation(LanguageEnum.sk, "Mobilná aplikácia")]
		MobileApp,
		/// <summary>
		/// WinCC, OperatorApp, Xamarin and TouchScreen, valued 3 to 6, each have one text given
		/// without a language.
		/// </summary>
		[Translation("WinCC OA")]
		WinCC,
		[Translation("Operator App")]
		OperatorApp,
		[Translation("Xamarin")]
		Xamarin,
		[Translation("Touch screen")]
		TouchScreen
	}

	/// <summary>
	/// Twelve payment services valued 0 to 11 by declaration order. Brand names get a single
	/// language-free text, while the account and cash members are translated per language.
	/// </summary>
	public enum PaymentServiceEnum
	{
		[Translation("LiqPay")]
		LiqPay,
		/// <summary>
		/// LiqPayApple shows ApplePay and ApplePay shows Apple Pay, so the two texts differ only by
		/// a space; LiqPayGoogle and GooglePay are alike in the same way. A text match that ignores
		/// spaces would treat each pair as one member.
		/// </summary>
		[Translation("ApplePay")]
		LiqPayApple,
		[Translation("GooglePay")]
		LiqPayGoogle,
		[Translation("Apple Pay")]
		ApplePay,
		[Translation("Google Pay")]
		GooglePay,
		[Translation("SMS")]
		SMS,
		/// <summary>
		/// Cash, Account and AccountBonus, valued 6 to 8, are the only payment services here with a
		/// text for each of the eight languages.
		/// </summary>
		[Translation(LanguageEnum.ru, "Наличные")]
		[Translation(LanguageEnum.en, "Cash")]
		[Translation(LanguageEnum.fr, "En espèces")]
		[Translation(LanguageEnum.pt, "Dinheiro")]
		[Translation(LanguageEnum.uk, "Готівкові гроші")]
		[Translation(LanguageEnum.de, "Bargeld")]
		[Translation(LanguageEnum.zh, "现金")]
		[Translation(LanguageEnum.sk, "Hotovosť")]
		Cash,
		[Translation(LanguageEnum.ru, "Основной счет")]
		[Translation(LanguageEnum.en, "Main account")]
		[Translation(LanguageEnum.fr, "Compte principal")]
		[Translation(LanguageEnum.pt, "Conta principal")]
		[Translation(LanguageEnum.uk, "Основний рахунок")]
		[Translation(LanguageEnum.de, "Sachkonto")]
		[Translation(LanguageEnum.zh, "主要帐户")]
		[Translation(LanguageEnum.sk, "Hlavný účet")]
		Account,
		[Translation(LanguageEnum.ru, "Бонусный счет")]
		[Translation(LanguageEnum.en, "Bonus account")]
		[Translation(LanguageEnum.fr, "Compte bonus")]
		[Translation(LanguageEnum.pt, "Conta bônus")]
		[Translation(LanguageEnum.uk, "Бонусний рахунок")]
		[Translation(LanguageEnum.de, "Bonuskonto")]
		[Translation(LanguageEnum.zh, "奖金帐户")]
		[Translation(LanguageEnum.sk, "Bonusový účet")]
		AccountBonus,
		[Translation("MonoPay")]
		MonoPay,
		[Translation("Stripe")]
		Stripe,
		[Translation("GPWebpay")]
		GPWebpay
	}

	/// <summary>
	/// Two customer types, Private=0 and Organization=1, so a default-initialised field holds
	/// Private.
	/// </summary>
	public enum CustomerTypeEnum
	{
		[Translation(LanguageEnum.ru, "Частное лицо")]
		[Translation(LanguageEnum.en, "Private person")]
		[Translation(LanguageEnum.fr, "Personne privée")]
		[Translation(LanguageEnum.pt, "Pessoa privada")]
		[Translation(LanguageEnum.uk, "Приватна особа")]
		[Translation(LanguageEnum.de, "Privatperson")]
		[Translation(LanguageEnum.zh, "私人")]
		[Translation(LanguageEnum.sk, "Súkromná osoba")]
		Private,
		[Translation(LanguageEnum.ru, "Организация")]
		[Translation(LanguageEnum.en, "Organization")]
		[Translation(LanguageEnum.fr, "Organisation")]
		[Translation(LanguageEnum.pt, "Organização")]
		[Translation(LanguageEnum.uk, "Організація")]
		[Translation(LanguageEnum.de, "Organisation")]
		[Translation(LanguageEnum.zh, "组织")]
		[Translation(LanguageEnum.sk, "Organizácia")]
		Organization
	}

	/// <summary>
	/// Two members: MA=0 has a text per language and EM=1 has a single language-free text.
	/// </summary>
	public enum NotificationDeliveryEnum
	{
		[Translation(LanguageEnum.ru, "Мобильное приложение")]
		[Translation(LanguageEnum.en, "Mobile application")]
		[Translation(LanguageEnum.fr, "Application mobile")]
		[Translation(LanguageEnum.pt, "Aplicativo móvel")]
		[Translation(LanguageEnum.uk, "Мобільний додаток")]
		[Translation(LanguageEnum.de, "Mobile Applikation")]
		[Translation(LanguageEnum.zh, "移动应用")]
		[Translation(LanguageEnum.sk, "Mobilná aplikácia")]
		MA,
		[Translation("E-mail")]
		EM
	}

	/// <summary>
	/// Thirteen members valued 0 to 12 by declaration order. The first eight carry an attribute for
	/// each of the eight languages.
	/// </summary>
	public enum NotificationTypeEnum
	{
		[Translation(LanguageEnum.ru, "Пополнение счета")]
		[Translation(LanguageEnum.en, "Add funds to account")]
		[Translation(LanguageEnum.fr, "Recharge")]
		[Translation(LanguageEnum.pt, "Adicione fundos à conta")]
		[Translation(LanguageEnum.uk, "Поповнення рахунку")]
		[Translation(LanguageEnum.de, "Geld zu Konto hinzufügen")]
		[Translation(LanguageEnum.zh, "添加资金到帐户")]
		[Translation(LanguageEnum.sk, "Doplnenie účtu")]
		AF,
		/// <summary>
		/// Under most languages CI and CD show the same texts as ChargingInterrupted and
		/// ChargingStopped in ChargingSessionStatusEnum, and only their sk texts differ. A
		/// displayed text alone does not tell which of the two enums it came from.
		/// </summary>
		[Translation(LanguageEnum.ru, "Зарядка началась")]
		[Translation(LanguageEnum.en, "Charging started")]
		[Translation(LanguageEnum.fr, "La charge a commencé")]
		[Translation(LanguageEnum.pt, "Carregamento iniciado")]
		[Translation(LanguageEnum.uk, "Зарядка почалася")]
		[Translation(LanguageEnum.de, "Ladevorgang gestartet")]
		[Translation(LanguageEnum.zh, "充电开始了")]
		[Translation(LanguageEnum.sk, "Nabíjanie sa začalo")]
		CS,
		[Translation(LanguageEnum.ru, "Зарядка прервалась")]
		[Translation(LanguageEnum.en, "Charging interrupted")]
		[Translation(LanguageEnum.fr, "Charge interrompue")]
		[Translation(LanguageEnum.pt, "Carregamento interrompido")]
		[Translation(LanguageEnum.uk, "Зарядка перервалася")]
		[Translation(LanguageEnum.de, "Laden unterbrochen")]
		[Translation(LanguageEnum.zh, "充电中断")]
		[Translation(LanguageEnum.sk, "Nabíjanie sa prerušilo")]
		CI,
		[Translation(LanguageEnum.ru, "Зарядка завершена")]
		[Translation(LanguageEnum.en, "Charging complete")]
		[Translation(LanguageEnum.fr, "Chargement terminé")]
		[Translation(LanguageEnum.pt, "Carregamento completo")]
		[Translation(LanguageEnum.uk, "Зарядка завершена")]
		[Translation(LanguageEnum.de, "Laden abgeschlossen")]
		[Translation(LanguageEnum.zh, "充电完成")]
		[Translation(LanguageEnum.sk, "Nabíjanie je ukončené")]
		CD,
		[Translation(LanguageEnum.ru, "Состояние связи с зарядным шкафом")]
		[Translation(LanguageEnum.en, "Charging box connection status")]
		[Translation(LanguageEnum.fr, "État de la connexion du boîtier de charge")]
		[Translation(LanguageEnum.pt, "Status de conexão da caixa de carga")]
		[Translation(LanguageEnum.uk, "Стан зв'язку із зарядним шафою")]
		[Translation(LanguageEnum.de, "Verbindungsstatus der Ladebox")]
		[Translation(LanguageEnum.zh, "充电箱连接状态")]
		[Translation(LanguageEnum.sk, "Stav komunikácie s nabíjacou stanicou")]
		PC,
		[Translation(LanguageEnum.ru, "Время резервирования истекло")]
		[Translation(LanguageEnum.en, "Reservation time is over")]
		[Translation(LanguageEnum.fr, "Le temps de réservation est terminé")]
		[Translation(LanguageEnum.pt, "O tempo de reserva acabou")]
		[Translation(LanguageEnum.uk, "Час резервування минув")]
		[Translation(LanguageEnum.de, "Reservierungszeit ist vorbei")]
		[Translation(LanguageEnum.zh, "预订时间结束")]
		[Translation(LanguageEnum.sk, "Čas rezervácie vypršal")]
		RO,
		[Translation(LanguageEnum.ru, "Начался простой")]
		[Translation(LanguageEnum.en, "Idle started")]
		[Translation(LanguageEnum.fr, "Le ralenti a démarré")]
		[Translation(LanguageEnum.pt, "Ocioso iniciado")]
		[Translation(LanguageEnum.uk, "Початок простою")]
		[Translation(LanguageEnum.de, "Leerlauf gestartet")]
		[Translation(LanguageEnum.zh, "空闲启动")]
		[Translation(LanguageEnum.sk, "Nečinnosť začala")]
		IS,
		[Translation(LanguageEnum.ru, "Простой завершен")]
		[Translation(LanguageEnum.en, "Idle complete")]
		[Translation(LanguageEnum.fr, "Inactivité terminée")]
		[Translation(LanguageEnum.pt, "Ocioso concluído")]
		[Translation(LanguageEnum.uk, "Простій завершено")]
		[Translation(LanguageEnum.de, "Leerlauf komplett")]
		[Translation(LanguageEnum.zh, "空闲完成")]
		[Translation(LanguageEnum.sk, "Nečinnosť dokončená")]
		ID,
		/// <summary>
		/// RM, RP, FM, SM and PM take the values 8 to 12 and carry no Translation attribute, unlike
		/// the eight members before them.
		/// </summary>
		RM, RP, FM, SM, PM
	}

	/// <summary>
	/// Nine countries valued 0 to 8, so a default-initialised field holds BR. BR through UA run in
	/// alphabetical order of their names at 0 to 7. SK sits last at 8, which leaves those earlier
	/// values untouched; placed alphabetically it would have shifted UA.
	/// </summary>
	public enum CountryEnum
	{
		[Translation(LanguageEnum.ru, "Бразилия")]
		[Translation(LanguageEnum.en, "Brazil")]
		[Translation(LanguageEnum.fr, "Brésil")]
		[Translation(LanguageEnum.pt, "Brasil")]
		[Translation(LanguageEnum.uk, "Бразилія")]
		[Translation(LanguageEnum.de, "Brasilien")]
		[Translation(LanguageEnum.zh, "巴西")]
		[Translation(LanguageEnum.sk, "Brazília")]
		BR,
		[Translation(LanguageEnum.ru, "Беларусь")]
		[Translation(LanguageEnum.en, "Belarus")]
		[Translation(LanguageEnum.fr, "Biélorussie")]
		[Translation(LanguageEnum.pt, "Bielo-Rússia")]
		[Translation(LanguageEnum.uk, "Білорусь")]
		[Translation(LanguageEnum.de, "Belarus")]
		[Translation(LanguageEnum.zh, "白俄罗斯")]
		[Translation(LanguageEnum.sk, "Bielorusko")]
		BY,
		[Translation(LanguageEnum.ru, "Канада")]
		[Translation(LanguageEnum.en, "Canada")]
		[Translation(LanguageEnum.fr, "Canada")]
		[Translation(LanguageEnum.pt, "Canadá")]
		[Translation(LanguageEnum.uk, "Канада")]
		[Translation(LanguageEnum.de, "Kanada")]
		[Translation(LanguageEnum.zh, "加拿大")]
		[Translation(LanguageEnum.sk, "Kanada")]
		CA,
		[Translation(LanguageEnum.ru, "Китай")]
		[Translation(LanguageEnum.en, "China")]
		[Translation(LanguageEnum.fr, "Chine")]
		[Translation(LanguageEnum.pt, "China")]
		[Translation(LanguageEnum.uk, "Китай")]
		[Translation(LanguageEnum.de, "China")]
		[Translation(LanguageEnum.zh, "中国")]
		[Translation(LanguageEnum.sk, "Čína")]
		CN,
		[Translation(LanguageEnum.ru, "Германия")]
		[Translation(LanguageEnum.en, "Germany")]
		[Translation(LanguageEnum.fr, "Allemagne")]
		[Translation(LanguageEnum.pt, "Alemanha")]
		[Translation(LanguageEnum.uk, "Німеччина")]
		[Translation(LanguageEnum.de, "Deutschland")]
		[Translation(LanguageEnum.zh, "德国")]
		[Translation(LanguageEnum.sk, "Nemecko")]
		DE,
		[Translation(LanguageEnum.ru, "Казахстан")]
		[Translation(LanguageEnum.en, "Kazakhstan")]
		[Translation(LanguageEnum.fr, "Kazakhstan")]
		[Translation(LanguageEnum.pt, "Cazaquistão")]
		[Translation(LanguageEnum.uk, "Казахстан")]
		[Translation(LanguageEnum.de, "Kasachstan")]
		[Translation(LanguageEnum.zh, "哈萨克斯坦")]
		[Translation(LanguageEnum.sk, "Kazachstan")]
		KZ,
		[Translation(LanguageEnum.ru, "Россия")]
		[Translation(LanguageEnum.en, "Russia")]
		[Translation(LanguageEnum.fr, "Russie")]
		[Translation(LanguageEnum.pt, "Rússia")]
		[Translation(LanguageEnum.uk, "Росія")]
		[Translation(LanguageEnum.de, "Russland")]
		[Translation(LanguageEnum.zh, "俄国")]
		[Translation(LanguageEnum.sk, "Rusko")]
		RU,
		[Translation(LanguageEnum.ru, "Украина")]
		[Translation(LanguageEnum.en, "Ukraine")]
		[Translation(LanguageEnum.fr, "Ukraine")]
		[Translation(LanguageEnum.pt, "Ucrânia")]
		[Translation(LanguageEnum.uk, "Україна")]
		[Translation(LanguageEnum.de, "Ukraine")]
		[Translation(LanguageEnum.zh, "乌克兰")]
		[Translation(LanguageEnum.sk, "Ukrajina")]
		UA,
		[Translation(LanguageEnum.ru, "Словакия")]
		[Translation(LanguageEnum.en, "Slovakia")]
		[Translation(LanguageEnum.fr, "Slovaquie")]
		[Translation(LanguageEnum.pt, "Eslováquia")]
		[Translation(LanguageEnum.uk, "Словаччина")]
		[Translation(LanguageEnum.de, "Slowakei")]
		[Translation(LanguageEnum.zh, "斯洛伐克")]
		[Translation(LanguageEnum.sk, "Slovensko")]
		SK
	}

}
