/*
 * Produces the wording of a purchaser's declaration that they transported and received invoiced
 * goods, in one of several European languages, along with the matching signing instructions. A
 * caller typically derives a language code with InferCode from the buyer's nation or VAT country,
 * resolves it to a language record with Get, and then passes that record to Body and
 * InstructionsFor together with the same omitArrivalDate flag, so that the declaration and its
 * instructions agree on whether an arrival date is printed. Choices lists every supported language
 * for selection. All shared state is held in three static dictionaries that are filled when the
 * type initializes and are only read afterwards.
 */
using System.Globalization;

namespace TorleNix;

/// <summary>
/// Holds no instance state, so every member is a pure lookup or text transformation over the static
/// tables below. In each language record, the code passed to the constructor equals its dictionary
/// key. Body relies on that code to find the receiver label, and InstructionsFor relies on it for
/// its English-only branch.
/// </summary>
public static class DeclarationLanguages
{
    /// <summary>
    /// A new array is sorted on each access. The sort uses the current culture, so the order of
    /// names that start with accented or non-Latin letters, such as "Čeština" or "Ελληνικά",
    /// depends on the calling thread's culture. Case is ignored when comparing names.
    /// </summary>
    public static IReadOnlyList<DeclarationLanguage> Choices =>
        Languages.Values.OrderBy(language => language.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();

    // The nation decides when it has a default language; otherwise the VAT country does,
    // and English is used when neither is known.
    public static string InferCode(string? nation, string vatCountry)
    {
        // A nation counts only if it is non-blank and is itself a key in CountryDefaults;
        // otherwise the VAT country is used instead. For example, nation "CH" with VAT country
        // "DE" gives "de", because "CH" has no entry. Nation "IT" with VAT country "DE" gives
        // "en", because "IT" is a key and maps to English. Keys compare case-insensitively, so
        // "de" behaves like "DE".
        string country = !string.IsNullOrWhiteSpace(nation) && CountryDefaults.ContainsKey(nation) ? nation : vatCountry;
        // A country with no entry in the table, whether it came from the nation or from the VAT
        // country, yields "en". The returned code is always a key of Languages, so passing it to
        // Get never falls back.
        return CountryDefaults.TryGetValue(country, out string? code) ? code : "en";
    }

    /// <summary>
    /// The lookup is case-insensitive, so "DE" and "de" return the same record. Any code that is
    /// not in the table returns the English record instead of failing, which means callers cannot
    /// tell an unknown code from a request for English.
    /// </summary>
    public static DeclarationLanguage Get(string code) =>
        Languages.TryGetValue(code, out DeclarationLanguage? language) ? language : Languages["en"];

    /// <summary>
    /// Returns the filled-in declaration followed by a received-by sentence written in the same
    /// language. With omitArrivalDate set, the arrival date prints as a blank line to be filled in
    /// by hand, while the transport date stays printed.
    /// </summary>
    public static string Body(DeclarationLanguage language, Invoice invoice, TransportInput input, bool omitArrivalDate = false)
    {
        // Only this local reference is replaced when the date is blanked, so the shared template
        // in the language record stays intact for later calls.
        string template = language.BodyTemplate;
        if (omitArrivalDate)
        {
            // The date (arg 4) appears twice in every template — once in the opening
            // declaration, once when the goods are stated to have arrived — so the
            // second occurrence is replaced with the blank (arg 9).
            int second = template.LastIndexOf("{4}", StringComparison.Ordinal);
            // The blank is substituted only when the last "{4}" comes after the first, which means
            // the template contains at least two occurrences. With a single occurrence, both
            // searches return the same index. With none, both return -1. In either case the
            // template is left unchanged and the date still prints.
            if (second > template.IndexOf("{4}", StringComparison.Ordinal))
            {
                // The slice skips three characters because "{4}" is three characters long. In the
                // English template, "The goods arrived there on {4}." becomes "The goods arrived
                // there on {9}.", which then formats as the underscore blank.
                template = template[..second] + "{9}" + template[(second + 3)..];
            }
        }
        // The arguments map positionally to placeholders {0} through {9}, as listed above the
        // Languages table. string.Format ignores arguments that a template does not use, so {9}
        // only appears when the replacement above has inserted it. A template containing a literal
        // brace or a placeholder above {9} would make this call throw. All addresses are expanded
        // with italian: false.
        string body = string.Format(
            CultureInfo.InvariantCulture,
            template,
            invoice.Buyer.Name,
            CountryNames.ExpandAddress(invoice.Buyer.Address, italian: false),
            invoice.Buyer.FullVat,
            invoice.Number,
            invoice.FormattedDate,
            invoice.Seller.Name,
            CountryNames.ExpandAddress(input.PickupAddress, italian: false),
            CountryNames.ExpandAddress(input.DeliveryAddress, italian: false),
            $"{input.Plate} ({CountryNames.ForCode(input.VehicleCountryCode, italian: false)}, {input.VehicleCountryCode})",
            "__________");
        // The received-by sentence is built here rather than in the templates. It starts with a
        // space so it follows the body's closing period. If a language code had no label, the
        // English "Received by" would be used. The buyer's name appears again after the label.
        string received = " " + ReceiverLabels.GetValueOrDefault(language.Code, ReceiverLabels["en"]) + ": " + invoice.Buyer.Name;
        // With OmitReceiverName set, the sentence ends right after the buyer's name. Otherwise the
        // receiver's name and identification are added in parentheses before the final period,
        // producing text such as "Received by <buyer> (<receiver and ID>)."
        return body + received + (input.OmitReceiverName ? "." : " (" + input.ReceiverNameWithId + ").");
    }

    // Without a printed arrival date the last sentence, about correcting the printed date,
    // is dropped; the English wording instead asks for the arrival date to be entered.
    public static string InstructionsFor(DeclarationLanguage language, bool omitArrivalDate)
    {
        // When the date is printed, the full instructions apply unchanged, including the sentence
        // about correcting a differing date.
        if (!omitArrivalDate)
        {
            return language.Instructions;
        }
        // LastIndexOf finds the gap between the second-to-last and the last sentence, because
        // every instructions text ends with a period and no trailing space. Keeping the text up to
        // lastSentence + 1 retains that period. Earlier ". " sequences, such as "24. rovatban" in
        // the Hungarian text, sit before the last sentence and do not affect the cut. For example,
        // "A. B. C." becomes "A. B.".
        int lastSentence = language.Instructions.LastIndexOf(". ", StringComparison.Ordinal);
        // If the text contains no ". " at all, the whole text is kept rather than being cut to
        // nothing.
        string withoutDateCorrection = lastSentence >= 0
            ? language.Instructions[..(lastSentence + 1)]
            : language.Instructions;
        // The comparison is ordinal and case-sensitive, which matches because every record's code
        // is lowercase. Only English gains the replacement sentence; every other language just
        // loses its last sentence.
        return language.Code == "en"
            ? withoutDateCorrection + " Enter the actual arrival date in this declaration and box 24 before signing."
            : withoutDateCorrection;
    }

    // Declaration wording per language. {0} buyer name, {1} buyer address, {2} buyer VAT ID,
    // {3} invoice number, {4} date, {5} seller, {6} pickup, {7} delivery,
    // {8} vehicle plate, {9} blank "__________" (stands in for the arrival date when it is
    // left out). Body() appends the received-by line itself, prefixed with its local label.
    static readonly Dictionary<string, DeclarationLanguage> Languages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = new("en", "English",
            "PURCHASER'S DECLARATION OF TRANSPORT AND RECEIPT OF GOODS",
            "{0}, established at {1}, VAT ID {2}, declares that on {4} it transported at its own care and expense the goods listed in invoice {3} from the premises of supplier {5}, {6}, to {7}, using a vehicle at its disposal, registration {8}. The goods arrived there on {4}.",
            "INSTRUCTIONS FOR THE PURCHASER",
            "Stamp (if available) and sign this declaration only after the goods have actually arrived. Send the signed declaration and the CMR consignment note with box 24 dated and signed to the supplier using a contact below, or hand them over at the next purchase. If the arrival date differs from the printed date, correct both documents before signing."),
        ["de"] = new("de", "Deutsch",
            "ERKLÄRUNG DES ERWERBERS ÜBER DEN TRANSPORT UND EMPFANG DER WAREN",
            "{0}, mit Sitz in {1}, USt-IdNr. {2}, erklärt, die in Rechnung {3} aufgeführten Waren am {4} auf eigene Veranlassung und Kosten vom Sitz des Lieferanten {5}, {6}, nach {7} mit einem ihm zur Verfügung stehenden Fahrzeug, Kennzeichen {8}, befördert zu haben. Die Waren sind dort am {4} eingetroffen.",
            "HINWEISE FÜR DEN ERWERBER",
            "Diese Erklärung erst nach der tatsächlichen Ankunft der Waren abstempeln (falls vorhanden) und unterschreiben. Die unterschriebene Erklärung und den CMR-Frachtbrief mit datiertem und unterschriebenem Feld 24 über einen der unten angegebenen Kontakte an den Lieferanten senden oder beim nächsten Einkauf persönlich übergeben. Weicht das tatsächliche Ankunftsdatum vom vorgedruckten Datum ab, beide Dokumente vor der Unterzeichnung berichtigen."),
        ["fr"] = new("fr", "Français",
            "DÉCLARATION DE L'ACQUÉREUR RELATIVE AU TRANSPORT ET À LA RÉCEPTION DES MARCHANDISES",
            "{0}, ayant son siège à {1}, numéro de TVA {2}, déclare avoir transporté le {4}, par ses propres moyens et à ses frais, les marchandises de la facture {3} depuis les locaux du fournisseur {5}, {6}, jusqu'à {7}, au moyen d'un véhicule à sa disposition immatriculé {8}. Les marchandises y sont arrivées le {4}.",
            "INSTRUCTIONS À L'ACQUÉREUR",
            "Apposer le cachet (s'il existe) et signer cette déclaration uniquement après l'arrivée effective des marchandises. Envoyer au fournisseur la déclaration signée et la lettre de voiture CMR dont la case 24 est datée et signée, par l'un des contacts indiqués ci-dessous, ou les remettre en main propre lors du prochain achat. Si la date d'arrivée diffère de la date préimprimée, corriger les deux documents avant signature."),
        ["nl"] = new("nl", "Nederlands",
            "VERKLARING VAN DE AFNEMER INZAKE VERVOER EN ONTVANGST VAN GOEDEREN",
            "{0}, gevestigd te {1}, btw-identificatienummer {2}, verklaart de goederen van factuur {3} op {4} voor eigen rekening en op eigen initiatief te hebben vervoerd vanaf de vestiging van leverancier {5}, {6}, naar {7}, met een ter beschikking staand voertuig met kenteken {8}. De goederen zijn daar op {4} aangekomen.",
            "INSTRUCTIES VOOR DE AFNEMER",
            "Stempel deze verklaring (indien mogelijk) en onderteken haar pas nadat de goederen daadwerkelijk zijn aangekomen. Stuur de ondertekende verklaring en de CMR-vrachtbrief met gedateerd en ondertekend vak 24 via een van de onderstaande contactgegevens naar de leverancier, of geef ze persoonlijk af bij de volgende aankoop. Wijkt de werkelijke aankomstdatum af van de voorgedrukte datum, corrigeer dan beide documenten vóór ondertekening."),
        ["es"] = new("es", "Español",
            "DECLARACIÓN DEL ADQUIRENTE SOBRE EL TRANSPORTE Y LA RECEPCIÓN DE LAS MERCANCÍAS",
            "{0}, con domicilio en {1} y NIF-IVA {2}, declara haber transportado el {4}, por su cuenta y a su cargo, las mercancías de la factura {3} desde la sede del proveedor {5}, {6}, hasta {7}, mediante un vehículo a su disposición con matrícula {8}. Las mercancías llegaron allí el {4}.",
            "INDICACIONES PARA EL ADQUIRENTE",
            "Selle (si dispone de sello) y firme esta declaración únicamente después de la llegada efectiva de las mercancías. Envíe al proveedor la declaración firmada y la carta de porte CMR con la casilla 24 fechada y firmada, utilizando uno de los contactos indicados abajo, o entréguelas personalmente en la próxima compra. Si la fecha real de llegada difiere de la impresa, corrija ambos documentos antes de firmarlos."),
        ["pt"] = new("pt", "Português",
            "DECLARAÇÃO DO ADQUIRENTE SOBRE O TRANSPORTE E A RECEÇÃO DAS MERCADORIAS",
            "{0}, com sede em {1} e número de IVA {2}, declara ter transportado em {4}, por sua conta e a seu cargo, as mercadorias da fatura {3} desde as instalações do fornecedor {5}, {6}, até {7}, num veículo à sua disposição com matrícula {8}. As mercadorias chegaram ao destino em {4}.",
            "INSTRUÇÕES PARA O ADQUIRENTE",
            "Carimbe (se tiver carimbo) e assine esta declaração apenas após a chegada efetiva das mercadorias. Envie ao fornecedor a declaração assinada e a carta de porte CMR com o campo 24 datado e assinado, através de um dos contactos abaixo, ou entregue-os pessoalmente na próxima compra. Se a data real de chegada for diferente da data impressa, corrija ambos os documentos antes de assinar."),
        ["sl"] = new("sl", "Slovenščina",
            "IZJAVA PRIDOBITELJA O PREVOZU IN PREJEMU BLAGA",
            "{0}, s sedežem na naslovu {1} in identifikacijsko številko za DDV {2}, izjavlja, da je dne {4} na lastne stroške in v lastni režiji prepeljal blago iz računa {3} s sedeža dobavitelja {5}, {6}, na naslov {7} z vozilom, ki mu je bilo na voljo, registrska oznaka {8}. Blago je na navedeni cilj prispelo dne {4}.",
            "NAVODILA ZA PRIDOBITELJA",
            "To izjavo žigosajte (če imate žig) in podpišite šele po dejanskem prispetju blaga. Podpisano izjavo in tovorni list CMR z datiranim in podpisanim poljem 24 pošljite dobavitelju prek enega od spodnjih kontaktov ali ju osebno izročite ob naslednjem nakupu. Če je dejanski datum prispetja drugačen od natisnjenega, pred podpisom popravite oba dokumenta."),
        ["hr"] = new("hr", "Hrvatski",
            "IZJAVA STJECATELJA O PRIJEVOZU I PRIMITKU ROBE",
            "{0}, sa sjedištem na adresi {1} i PDV identifikacijskim brojem {2}, izjavljuje da je dana {4} o vlastitom trošku i u vlastitoj organizaciji prevezao robu iz računa {3} iz sjedišta dobavljača {5}, {6}, na adresu {7}, vozilom koje mu je na raspolaganju, registarske oznake {8}. Roba je tamo stigla dana {4}.",
            "UPUTE ZA STJECATELJA",
            "Ovu izjavu ovjerite pečatom (ako ga imate) i potpišite tek nakon stvarnog dolaska robe. Potpisanu izjavu i CMR teretni list s datiranim i potpisanim poljem 24 pošaljite dobavljaču putem jednog od kontakata navedenih u nastavku ili ih osobno predajte pri sljedećoj kupnji. Ako se stvarni datum dolaska razlikuje od otisnutog, ispravite oba dokumenta prije potpisivanja."),
        ["cs"] = new("cs", "Čeština",
            "PROHLÁŠENÍ ODBĚRATELE O PŘEPRAVĚ A PŘEVZETÍ ZBOŽÍ",
            "{0}, se sídlem na adrese {1} a DIČ {2}, prohlašuje, že dne {4} na vlastní náklady a vlastními prostředky přepravil zboží uvedené na faktuře {3} ze sídla dodavatele {5}, {6}, na adresu {7}, vozidlem, které měl k dispozici, registrační značky {8}. Zboží tam dorazilo dne {4}.",
            "POKYNY PRO ODBĚRATELE",
            "Toto prohlášení opatřete razítkem (je-li k dispozici) a podepište až po skutečném doručení zboží. Podepsané prohlášení a nákladní list CMR s datovanou a podepsanou kolonkou 24 zašlete dodavateli prostřednictvím níže uvedeného kontaktu nebo je předejte osobně při dalším nákupu. Pokud se skutečné datum doručení liší od předtištěného, opravte před podpisem oba dokumenty."),
        ["sk"] = new("sk", "Slovenčina",
            "VYHLÁSENIE NADOBÚDATEĽA O PREPRAVE A PREVZATÍ TOVARU",
            "{0}, so sídlom na adrese {1} a IČ DPH {2}, vyhlasuje, že dňa {4} na vlastné náklady a vlastnými prostriedkami prepravil tovar uvedený vo faktúre {3} zo sídla dodávateľa {5}, {6}, na adresu {7}, vozidlom, ktoré mal k dispozícii, s evidenčným číslom {8}. Tovar tam dorazil dňa {4}.",
            "POKYNY PRE NADOBÚDATEĽA",
            "Toto vyhlásenie opečiatkujte (ak máte pečiatku) a podpíšte až po skutočnom doručení tovaru. Podpísané vyhlásenie a nákladný list CMR s datovaným a podpísaným poľom 24 zašlite dodávateľovi prostredníctvom kontaktov uvedených nižšie alebo ich odovzdajte osobne pri ďalšom nákupe. Ak sa skutočný dátum doručenia líši od predtlačeného, pred podpisom opravte oba dokumenty."),
        ["pl"] = new("pl", "Polski",
            "OŚWIADCZENIE NABYWCY O PRZEWOZIE I OTRZYMANIU TOWARÓW",
            "{0}, z siedzibą pod adresem {1}, numer VAT UE {2}, oświadcza, że dnia {4} na własny koszt i we własnym zakresie przewiózł towary z faktury {3} z siedziby dostawcy {5}, {6}, pod adres {7}, pojazdem pozostającym do jego dyspozycji o numerze rejestracyjnym {8}. Towary dotarły tam dnia {4}.",
            "INSTRUKCJE DLA NABYWCY",
            "Oświadczenie należy opatrzyć pieczęcią (jeśli jest dostępna) i podpisać dopiero po faktycznym dotarciu towarów. Podpisane oświadczenie oraz list przewozowy CMR z datą i podpisem w polu 24 należy przesłać dostawcy za pomocą jednego z poniższych kontaktów albo przekazać osobiście przy następnym zakupie. Jeśli rzeczywista data dostawy różni się od wydrukowanej, należy poprawić oba dokumenty przed podpisaniem."),
        ["hu"] = new("hu", "Magyar",
            "A VEVŐ NYILATKOZATA AZ ÁRUK FUVAROZÁSÁRÓL ÉS ÁTVÉTELÉRŐL",
            "{0}, székhelye: {1}, közösségi adószáma: {2}, kijelenti, hogy {4} napján saját szervezésében és költségén elszállította a {3} számú számlán szereplő árukat a szállító {5} telephelyéről ({6}) a következő címre: {7}, a rendelkezésére álló, {8} rendszámú járművel. Az áruk {4} napján érkeztek meg.",
            "TÁJÉKOZTATÁS A VEVŐNEK",
            "A nyilatkozatot csak az áruk tényleges megérkezése után bélyegezze le (ha van bélyegzője) és írja alá. Az aláírt nyilatkozatot és a 24. rovatban dátummal és aláírással ellátott CMR-fuvarlevelet az alábbi elérhetőségek egyikén küldje meg a szállítónak, vagy a következő vásárláskor személyesen adja át. Ha a tényleges érkezési dátum eltér a nyomtatott dátumtól, aláírás előtt mindkét dokumentumot javítsa ki."),
        ["ro"] = new("ro", "Română",
            "DECLARAȚIA CUMPĂRĂTORULUI PRIVIND TRANSPORTUL ȘI RECEPȚIA MĂRFURILOR",
            "{0}, cu sediul la {1} și codul de TVA {2}, declară că la data de {4} a transportat pe cheltuiala și prin grija proprie mărfurile din factura {3} de la sediul furnizorului {5}, {6}, la adresa {7}, cu un vehicul aflat la dispoziția sa, număr de înmatriculare {8}. Mărfurile au sosit acolo la data de {4}.",
            "INSTRUCȚIUNI PENTRU CUMPĂRĂTOR",
            "Aplicați ștampila (dacă există) și semnați această declarație numai după sosirea efectivă a mărfurilor. Trimiteți furnizorului declarația semnată și scrisoarea de trăsură CMR cu rubrica 24 datată și semnată, folosind unul dintre contactele de mai jos, sau predați-le personal la următoarea achiziție. Dacă data reală a sosirii diferă de cea tipărită, corectați ambele documente înainte de semnare."),
        ["bg"] = new("bg", "Български",
            "ДЕКЛАРАЦИЯ НА ПРИДОБИВАЩИЯ ЗА ПРЕВОЗ И ПОЛУЧАВАНЕ НА СТОКИТЕ",
            "{0}, със седалище на адрес {1} и ДДС номер {2}, декларира, че на {4} е превозил за своя сметка и със собствени средства стоките по фактура {3} от обекта на доставчика {5}, {6}, до адрес {7}, с превозно средство на негово разположение с регистрационен номер {8}. Стоките са пристигнали там на {4}.",
            "УКАЗАНИЯ ЗА ПРИДОБИВАЩИЯ",
            "Подпечатайте (ако имате печат) и подпишете тази декларация едва след действителното пристигане на стоките. Изпратете на доставчика подписаната декларация и товарителницата CMR с дата и подпис в поле 24 чрез някой от посочените по-долу контакти или ги предайте лично при следваща покупка. Ако действителната дата на пристигане се различава от отпечатаната, коригирайте и двата документа преди подписване."),
        ["el"] = new("el", "Ελληνικά",
            "ΔΗΛΩΣΗ ΤΟΥ ΑΓΟΡΑΣΤΗ ΓΙΑ ΤΗ ΜΕΤΑΦΟΡΑ ΚΑΙ ΠΑΡΑΛΑΒΗ ΤΩΝ ΑΓΑΘΩΝ",
            "Ο/Η {0}, με έδρα στη διεύθυνση {1} και αριθμό ΦΠΑ {2}, δηλώνει ότι στις {4} μετέφερε με δική του/της μέριμνα και δαπάνη τα αγαθά του τιμολογίου {3} από την έδρα του προμηθευτή {5}, {6}, στη διεύθυνση {7}, με όχημα στη διάθεσή του/της, αριθμός κυκλοφορίας {8}. Τα αγαθά έφθασαν εκεί στις {4}.",
            "ΟΔΗΓΙΕΣ ΠΡΟΣ ΤΟΝ ΑΓΟΡΑΣΤΗ",
            "Σφραγίστε (εφόσον υπάρχει σφραγίδα) και υπογράψτε τη δήλωση μόνο μετά την πραγματική άφιξη των αγαθών. Στείλτε στον προμηθευτή την υπογεγραμμένη δήλωση και τη φορτωτική CMR με ημερομηνία και υπογραφή στο πεδίο 24 μέσω μιας από τις παρακάτω επαφές ή παραδώστε τα αυτοπροσώπως κατά την επόμενη αγορά. Αν η πραγματική ημερομηνία άφιξης διαφέρει από την προτυπωμένη, διορθώστε και τα δύο έγγραφα πριν από την υπογραφή."),
        ["da"] = new("da", "Dansk",
            "KØBERENS ERKLÆRING OM TRANSPORT OG MODTAGELSE AF VARER",
            "{0}, med adresse {1} og momsnummer {2}, erklærer at have transporteret varerne på faktura {3} den {4} for egen regning og ved egen foranstaltning fra leverandøren {5}, {6}, til {7} med et køretøj til sin rådighed med registreringsnummer {8}. Varerne ankom dertil den {4}.",
            "VEJLEDNING TIL KØBEREN",
            "Denne erklæring må først stemples (hvis muligt) og underskrives, når varerne faktisk er ankommet. Send den underskrevne erklæring og CMR-fragtbrevet med dateret og underskrevet felt 24 til leverandøren via en af nedenstående kontaktmuligheder, eller aflever dem personligt ved næste køb. Hvis den faktiske ankomstdato afviger fra den fortrykte dato, skal begge dokumenter rettes inden underskrift."),
        ["sv"] = new("sv", "Svenska",
            "KÖPARENS FÖRKLARING OM TRANSPORT OCH MOTTAGANDE AV VAROR",
            "{0}, med säte på {1} och momsregistreringsnummer {2}, förklarar att företaget den {4} på egen bekostnad och i egen regi transporterade varorna i faktura {3} från leverantören {5}, {6}, till {7}, med ett fordon som stod till dess förfogande, registreringsnummer {8}. Varorna anlände dit den {4}.",
            "ANVISNINGAR TILL KÖPAREN",
            "Stämpla (om stämpel finns) och underteckna denna förklaring först när varorna faktiskt har anlänt. Skicka den undertecknade förklaringen och CMR-fraktsedeln med daterat och undertecknat fält 24 till leverantören via någon av kontakterna nedan, eller lämna dem personligen vid nästa köp. Om det faktiska ankomstdatumet skiljer sig från det förtryckta ska båda dokumenten rättas före underskrift."),
        ["fi"] = new("fi", "Suomi",
            "OSTAJAN VAKUUTUS TAVAROIDEN KULJETUKSESTA JA VASTAANOTOSTA",
            "{0}, jonka toimipaikka on {1} ja ALV-tunniste {2}, vakuuttaa kuljettaneensa laskussa {3} mainitut tavarat {4} omalla kustannuksellaan ja omasta toimestaan toimittajan {5} toimipaikasta osoitteesta {6} osoitteeseen {7} käytössään olleella ajoneuvolla, rekisteritunnus {8}. Tavarat saapuivat perille {4}.",
            "OHJEET OSTAJALLE",
            "Leimaa (jos leima on käytettävissä) ja allekirjoita tämä vakuutus vasta tavaroiden tosiasiallisen saapumisen jälkeen. Lähetä allekirjoitettu vakuutus ja CMR-rahtikirja, jonka kohta 24 on päivätty ja allekirjoitettu, toimittajalle alla olevien yhteystietojen kautta tai luovuta ne henkilökohtaisesti seuraavan oston yhteydessä. Jos todellinen saapumispäivä poikkeaa esipainetusta päivästä, korjaa molemmat asiakirjat ennen allekirjoitusta."),
        ["et"] = new("et", "Eesti",
            "OSTJA KINNITUS KAUBA VEO JA KÄTTESAAMISE KOHTA",
            "{0}, asukohaga {1} ja käibemaksukohustuslase number {2}, kinnitab, et vedas {4} omal kulul ja omal korraldusel arvel {3} nimetatud kauba tarnija {5} asukohast {6} aadressile {7}, kasutades tema käsutuses olnud sõidukit registreerimisnumbriga {8}. Kaup saabus sinna {4}.",
            "JUHISED OSTJALE",
            "Templiga kinnitage (kui tempel on olemas) ja allkirjastage see kinnitus alles pärast kauba tegelikku saabumist. Saatke allkirjastatud kinnitus ja CMR-saateleht, mille lahter 24 on kuupäevastatud ja allkirjastatud, tarnijale alltoodud kontaktide kaudu või andke need üle isiklikult järgmisel ostul. Kui tegelik saabumiskuupäev erineb eeltrükitud kuupäevast, parandage mõlemad dokumendid enne allkirjastamist."),
        ["lv"] = new("lv", "Latviešu",
            "PIRCĒJA APLIECINĀJUMS PAR PREČU PĀRVADĀŠANU UN SAŅEMŠANU",
            "{0}, juridiskā adrese {1}, PVN numurs {2}, apliecina, ka {4} par saviem līdzekļiem un paša organizētā pārvadājumā nogādāja rēķinā {3} norādītās preces no piegādātāja {5} adreses {6} uz adresi {7} ar tā rīcībā esošu transportlīdzekli, reģistrācijas numurs {8}. Preces tur ieradās {4}.",
            "NORĀDĪJUMI PIRCĒJAM",
            "Apzīmogojiet (ja ir zīmogs) un parakstiet šo apliecinājumu tikai pēc preču faktiskās ierašanās. Nosūtiet piegādātājam parakstīto apliecinājumu un CMR pavadzīmi ar datētu un parakstītu 24. aili, izmantojot kādu no tālāk norādītajiem kontaktiem, vai nododiet tos personīgi nākamā pirkuma laikā. Ja faktiskais ierašanās datums atšķiras no iepriekš iespiestā, pirms parakstīšanas izlabojiet abus dokumentus."),
        ["lt"] = new("lt", "Lietuvių",
            "PIRKĖJO PAREIŠKIMAS DĖL PREKIŲ GABENIMO IR GAVIMO",
            "{0}, kurios buveinė yra {1}, PVM mokėtojo kodas {2}, pareiškia, kad {4} savo lėšomis ir savo rūpesčiu nugabeno sąskaitoje faktūroje {3} nurodytas prekes iš tiekėjo {5} buveinės adresu {6} į adresą {7} jai prieinama transporto priemone, valstybinis numeris {8}. Prekės ten atvyko {4}.",
            "NURODYMAI PIRKĖJUI",
            "Šį pareiškimą antspauduokite (jei turite antspaudą) ir pasirašykite tik prekėms faktiškai atvykus. Pasirašytą pareiškimą ir CMR važtaraštį su data ir parašu 24 laukelyje išsiųskite tiekėjui vienu iš toliau nurodytų kontaktų arba perduokite asmeniškai kito pirkimo metu. Jei tikroji atvykimo data skiriasi nuo iš anksto atspausdintos, prieš pasirašydami pataisykite abu dokumentus."),
        ["mt"] = new("mt", "Malti",
            "DIKJARAZZJONI TAX-XERREJ DWAR IT-TRASPORT U R-RIĊEVIMENT TAL-OĠĠETTI",
            "{0}, b'sede fi {1} u numru tal-VAT {2}, jiddikjara li fil-{4} ittrasporta bi spejjeż tiegħu u taħt ir-responsabbiltà tiegħu l-oġġetti tal-fattura {3} mill-bini tal-fornitur {5}, {6}, lejn {7}, b'vettura għad-dispożizzjoni tiegħu bin-numru ta' reġistrazzjoni {8}. L-oġġetti waslu hemm fil-{4}.",
            "ISTRUZZJONIJIET GĦAX-XERREJ",
            "Ittimbra (jekk għandek timbru) u ffirma din id-dikjarazzjoni biss wara li l-oġġetti jkunu tassew waslu. Ibgħat id-dikjarazzjoni ffirmata u l-ittra tal-ġarr CMR bil-kaxxa 24 datata u ffirmata lill-fornitur permezz ta' wieħed mill-kuntatti hawn taħt, jew għaddihom personalment fix-xiri li jmiss. Jekk id-data vera tal-wasla tkun differenti minn dik stampata, ikkoreġi ż-żewġ dokumenti qabel tiffirma."),
        ["ga"] = new("ga", "Gaeilge",
            "DEARBHÚ AN CHEANNAITHEORA FAOI IOMPAR AGUS FÁIL NA nEARRAÍ",
            "Dearbhaíonn {0}, a bhfuil a cheannáras ag {1} agus uimhir CBL {2} aige, gur iompair sé na hearraí ar shonrasc {3} ar {4} faoina chúram agus ar a chostas féin ó áitreabh an tsoláthraí {5}, {6}, go {7}, i bhfeithicil a bhí ar fáil dó, uimhir chlárúcháin {8}. Shroich na hearraí an ceann scríbe ar {4}.",
            "TREORACHA DON CHEANNAITHEOIR",
            "Ná cuir stampa (má tá ceann ar fáil) ná síniú leis an dearbhú seo go dtí go mbeidh na hearraí tagtha i ndáiríre. Seol an dearbhú sínithe agus an nóta coinsíneachta CMR, agus bosca 24 dátaithe agus sínithe, chuig an soláthraí trí cheann de na sonraí teagmhála thíos, nó tabhair ar láimh iad ag an gcéad cheannach eile. Má tá an dáta teachta iarbhír difriúil ón dáta réamhchlóite, ceartaigh an dá dhoiciméad roimh shíniú.")
    };

    /// <summary>
    /// Maps two-letter country codes to declaration language codes, and every value is a key of
    /// Languages. Both "EL" and "GR" map to Greek, so either form of the code for Greece works.
    /// "IE", "IT" and "XI" map to English, "AT" maps to German, and "BE" and "LU" map to French.
    /// Any country not listed falls back to English in InferCode.
    /// </summary>
    static readonly Dictionary<string, string> CountryDefaults = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AT"] = "de", ["BE"] = "fr", ["BG"] = "bg", ["CY"] = "el", ["CZ"] = "cs", ["DE"] = "de",
        ["DK"] = "da", ["EE"] = "et", ["EL"] = "el", ["GR"] = "el", ["ES"] = "es", ["FI"] = "fi",
        ["FR"] = "fr", ["HR"] = "hr", ["HU"] = "hu", ["IE"] = "en", ["IT"] = "en", ["LT"] = "lt",
        ["LU"] = "fr", ["LV"] = "lv", ["MT"] = "mt", ["NL"] = "nl", ["PL"] = "pl", ["PT"] = "pt",
        ["RO"] = "ro", ["SE"] = "sv", ["SI"] = "sl", ["SK"] = "sk", ["XI"] = "en"
    };

    /// <summary>
    /// Has exactly one label for each of the 23 language codes in Languages. The "en" entry is also
    /// the fallback that Body reads directly, so removing it would make the lookup in Body throw.
    /// </summary>
    static readonly Dictionary<string, string> ReceiverLabels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = "Received by", ["de"] = "Empfangen von", ["fr"] = "Reçu par", ["nl"] = "Ontvangen door",
        ["es"] = "Recibido por", ["pt"] = "Recebido por", ["sl"] = "Prejel", ["hr"] = "Primio",
        ["cs"] = "Převzal", ["sk"] = "Prevzal", ["pl"] = "Odebrał", ["hu"] = "Átvette", ["ro"] = "Primit de",
        ["bg"] = "Получено от", ["el"] = "Παραλήφθηκε από", ["da"] = "Modtaget af", ["sv"] = "Mottaget av",
        ["fi"] = "Vastaanottaja", ["et"] = "Vastu võtnud", ["lv"] = "Saņēma", ["lt"] = "Gavo",
        ["mt"] = "Riċevut minn", ["ga"] = "Faighte ag"
    };
}
