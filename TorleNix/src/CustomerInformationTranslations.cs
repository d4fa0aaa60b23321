/*
 * Holds, for each of 24 EU language codes, a fixed customer notice asking the buyer to return a
 * signed transport-and-receipt declaration and a CMR with box 24 dated and signed, plus three
 * section headings per language. Two private case-insensitive dictionaries are keyed by the same
 * language codes: one maps a code to its full text record, the other to a heading triple. A caller
 * picks a code from Codes, then calls Get for the notice body and Headings for the section titles.
 * Both lookups throw ArgumentOutOfRangeException for an unknown code. The shown code never changes
 * either table after static initialization.
 */
namespace TorleNix;

/// <summary>
/// Testi informativi nelle lingue ufficiali UE.
/// </summary>
public static class CustomerInformationTranslations
{
    /// <summary>
    /// Each entry passes six strings to the text record in a fixed order: the language's own name,
    /// the notice title, the opening request, the purpose paragraph, the checks to make before
    /// signing, and the return instructions. OrdinalIgnoreCase makes "EN", "En" and "en" the same
    /// key, and it compares characters without culture rules. This dictionary alone feeds Codes, so
    /// adding a key here offers that language to callers. The headings table is separate and must
    /// get the same key.
    /// </summary>
    private static readonly Dictionary<string, CustomerInformationText> Texts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["it"] = new("Italiano",
            "Informazioni al cliente",
            "Gentile Cliente, per documentare il trasporto delle merci dall’Italia e il loro arrivo presso la destinazione estera, Le chiediamo di restituire la dichiarazione di avvenuto trasporto e ricevimento e il CMR con il campo 24 datato e firmato.",
            "Nelle vendite di beni tra Stati membri dell’Unione europea, il cedente deve poter documentare che le merci hanno lasciato l’Italia e sono arrivate nello Stato di destinazione. Se il trasporto è organizzato dal cliente, la conferma di chi riceve le merci contribuisce a documentare l’arrivo e viene conservata insieme alle altre prove disponibili.",
            "Verifichi descrizione e quantità delle merci, destinazione, targa, data effettiva di arrivo e nome della persona ricevente. Se la data è vuota, la compili. Se è diversa da quella prestampata, la corregga sia nella dichiarazione sia nel campo 24 del CMR.",
            "Apponga il timbro, se utilizzato, e firmi la dichiarazione. Indichi la data effettiva di ricevimento e firmi il campo 24 del CMR. Invii entrambi i documenti al recapito indicato dal cedente oppure li consegni a mano se prevede altri acquisti a breve."),
        ["en"] = new("English",
            "Customer information",
            "Dear Customer, to document the transport of the goods from Italy and their arrival at the foreign destination, please return the declaration confirming transport and receipt and the CMR with box 24 dated and signed.",
            "For sales of goods between EU Member States, the supplier must be able to document that the goods left Italy and arrived in the destination Member State. Where the customer arranged transport, confirmation from the person who received the goods helps document their arrival and is kept with other available evidence.",
            "Check the description and quantity of the goods, destination, vehicle registration number, actual arrival date and name of the person who received the goods. Enter a missing arrival date. If it differs from the preprinted date, correct it in both the declaration and box 24 of the CMR.",
            "Stamp the declaration if you normally use a stamp, and sign it. Enter the actual receipt date and sign box 24 of the CMR. Send both documents to the contact given by the supplier, or hand them over if you expect to make another purchase soon."),
        ["de"] = new("Deutsch",
            "Informationen für den Kunden",
            "Sehr geehrte Damen und Herren, zur Dokumentation der Beförderung der Waren aus Italien und ihrer Ankunft am ausländischen Bestimmungsort bitten wir Sie, die Erklärung über Beförderung und Wareneingang sowie das CMR-Dokument mit datiertem und unterschriebenem Feld 24 zurückzusenden.",
            "Bei Warenlieferungen zwischen EU-Mitgliedstaaten muss der Lieferant dokumentieren können, dass die Waren Italien verlassen haben und im Bestimmungsmitgliedstaat angekommen sind. Wenn der Kunde die Beförderung organisiert hat, trägt die Bestätigung der empfangenden Person zur Dokumentation der Ankunft bei und wird mit weiteren verfügbaren Nachweisen aufbewahrt.",
            "Prüfen Sie Warenbezeichnung und -menge, Bestimmungsort, Fahrzeugkennzeichen, tatsächliches Ankunftsdatum und Namen der empfangenden Person. Tragen Sie ein fehlendes Datum ein. Weicht es vom vorgedruckten Datum ab, berichtigen Sie sowohl die Erklärung als auch Feld 24 des CMR-Dokuments.",
            "Stempeln Sie die Erklärung ab, falls Sie üblicherweise einen Stempel verwenden, und unterschreiben Sie sie. Tragen Sie das tatsächliche Empfangsdatum ein und unterschreiben Sie Feld 24 des CMR-Dokuments. Senden Sie beide Unterlagen an den vom Lieferanten angegebenen Kontakt oder übergeben Sie sie bei einem baldigen weiteren Einkauf persönlich."),
        ["fr"] = new("Français",
            "Informations pour le client",
            "Cher Client, pour documenter le transport des marchandises depuis l’Italie et leur arrivée à destination, veuillez renvoyer la déclaration de transport et de réception ainsi que le CMR dont la case 24 est datée et signée.",
            "Pour une vente de biens entre États membres de l’Union européenne, le fournisseur doit pouvoir documenter la sortie des marchandises d’Italie et leur arrivée dans l’État de destination. La confirmation du destinataire contribue à établir cette arrivée.",
            "Vérifiez la description et la quantité des marchandises, la destination, l’immatriculation du véhicule, la date réelle d’arrivée et le nom de la personne qui les a reçues. Complétez ou corrigez la date dans la déclaration et dans la case 24 du CMR.",
            "Apposez votre cachet si vous l’utilisez, puis signez la déclaration. Datez et signez la case 24 du CMR. Envoyez les deux documents au contact indiqué par le fournisseur ou remettez-les en main propre lors d’un prochain achat."),
        ["nl"] = new("Nederlands",
            "Informatie voor de klant",
            "Geachte klant, om het vervoer van de goederen uit Italië en hun aankomst op de buitenlandse bestemming te documenteren, verzoeken wij u de verklaring van vervoer en ontvangst en de CMR met gedateerd en ondertekend vak 24 terug te sturen.",
            "Bij goederenverkopen tussen EU-lidstaten moet de leverancier kunnen aantonen dat de goederen Italië hebben verlaten en in de lidstaat van bestemming zijn aangekomen. De bevestiging van de ontvanger helpt deze aankomst te documenteren.",
            "Controleer omschrijving en hoeveelheid van de goederen, bestemming, kenteken, werkelijke aankomstdatum en naam van de ontvanger. Vul een ontbrekende datum in of corrigeer een afwijkende datum in de verklaring en in vak 24 van de CMR.",
            "Stempel de verklaring indien gebruikelijk en onderteken haar. Dateer en onderteken vak 24 van de CMR. Stuur beide documenten naar het door de leverancier opgegeven contact of geef ze bij een volgende aankoop persoonlijk af."),
        ["es"] = new("Español",
            "Información para el cliente",
            "Estimado cliente: para documentar el transporte de las mercancías desde Italia y su llegada al destino extranjero, le pedimos que devuelva la declaración de transporte y recepción y el CMR con la casilla 24 fechada y firmada.",
            "En las ventas de bienes entre Estados miembros de la UE, el proveedor debe poder documentar que las mercancías salieron de Italia y llegaron al Estado de destino. La confirmación de quien las recibe ayuda a documentar dicha llegada.",
            "Compruebe la descripción y cantidad de las mercancías, el destino, la matrícula, la fecha real de llegada y el nombre de la persona receptora. Complete o corrija la fecha en la declaración y en la casilla 24 del CMR.",
            "Selle la declaración si utiliza sello y fírmela. Feche y firme la casilla 24 del CMR. Envíe ambos documentos al contacto indicado por el proveedor o entréguelos en mano en una próxima compra."),
        ["pt"] = new("Português",
            "Informações para o cliente",
            "Caro Cliente, para documentar o transporte das mercadorias de Itália e a sua chegada ao destino estrangeiro, pedimos que devolva a declaração de transporte e receção e o CMR com o campo 24 datado e assinado.",
            "Nas vendas de bens entre Estados-Membros da UE, o fornecedor deve poder documentar que as mercadorias saíram de Itália e chegaram ao Estado de destino. A confirmação de quem as recebeu ajuda a documentar essa chegada.",
            "Verifique a descrição e a quantidade das mercadorias, o destino, a matrícula, a data efetiva de chegada e o nome de quem as recebeu. Preencha ou corrija a data na declaração e no campo 24 do CMR.",
            "Carimbe a declaração, se utilizar carimbo, e assine-a. Date e assine o campo 24 do CMR. Envie ambos os documentos para o contacto indicado pelo fornecedor ou entregue-os pessoalmente numa próxima compra."),
        ["sl"] = new("Slovenščina",
            "Informacije za kupca",
            "Spoštovani kupec, za dokazovanje prevoza blaga iz Italije in njegovega prihoda v tujino vas prosimo, da vrnete izjavo o prevozu in prejemu ter CMR z datiranim in podpisanim poljem 24.",
            "Pri prodaji blaga med državami članicami EU mora dobavitelj lahko dokazati, da je blago zapustilo Italijo in prispelo v namembno državo. Potrditev prejemnika pomaga dokazati prihod blaga.",
            "Preverite opis in količino blaga, namembni kraj, registrsko številko vozila, dejanski datum prihoda in ime osebe, ki je blago prejela. Manjkajoči ali napačni datum dopolnite oziroma popravite v izjavi in polju 24 CMR.",
            "Izjavo žigosajte, če uporabljate žig, in jo podpišite. Datirajte in podpišite polje 24 CMR. Oba dokumenta pošljite na naslov, ki ga navede dobavitelj, ali ju osebno izročite ob naslednjem nakupu."),
        ["hr"] = new("Hrvatski",
            "Informacije za kupca",
            "Poštovani kupče, radi dokumentiranja prijevoza robe iz Italije i njezina dolaska na odredište u inozemstvu, molimo da vratite izjavu o prijevozu i primitku te CMR s datiranim i potpisanim poljem 24.",
            "Kod prodaje robe između država članica EU-a dobavljač mora moći dokumentirati da je roba napustila Italiju i stigla u državu odredišta. Potvrda osobe koja je primila robu pomaže dokumentirati njezin dolazak.",
            "Provjerite opis i količinu robe, odredište, registracijsku oznaku vozila, stvarni datum dolaska i ime primatelja. Datum koji nedostaje ili je netočan unesite odnosno ispravite u izjavi i polju 24 CMR-a.",
            "Ovjerite izjavu pečatom ako ga koristite i potpišite je. Datirajte i potpišite polje 24 CMR-a. Oba dokumenta pošaljite na kontakt koji je naveo dobavljač ili ih osobno predajte pri sljedećoj kupnji."),
        ["cs"] = new("Čeština",
            "Informace pro zákazníka",
            "Vážený zákazníku, k doložení přepravy zboží z Itálie a jeho příjezdu do zahraničního místa určení Vás žádáme o vrácení prohlášení o přepravě a převzetí a CMR s datovanou a podepsanou kolonkou 24.",
            "Při prodeji zboží mezi členskými státy EU musí dodavatel umět doložit, že zboží opustilo Itálii a dorazilo do státu určení. Potvrzení osoby, která zboží převzala, pomáhá doložit jeho příjezd.",
            "Zkontrolujte popis a množství zboží, místo určení, registrační značku vozidla, skutečné datum příjezdu a jméno příjemce. Chybějící nebo nesprávné datum doplňte či opravte v prohlášení a v kolonce 24 CMR.",
            "Prohlášení opatřete razítkem, pokud je používáte, a podepište je. Uveďte datum a podepište kolonku 24 CMR. Oba dokumenty zašlete na kontakt sdělený dodavatelem nebo je osobně předejte při dalším nákupu."),
        ["sk"] = new("Slovenčina",
            "Informácie pre zákazníka",
            "Vážený zákazník, na zdokumentovanie prepravy tovaru z Talianska a jeho príchodu do zahraničného miesta určenia Vás žiadame o vrátenie vyhlásenia o preprave a prevzatí a CMR s dátumom a podpisom v kolónke 24.",
            "Pri predaji tovaru medzi členskými štátmi EÚ musí dodávateľ vedieť preukázať, že tovar opustil Taliansko a prišiel do štátu určenia. Potvrdenie osoby, ktorá tovar prevzala, pomáha tento príchod zdokumentovať.",
            "Skontrolujte opis a množstvo tovaru, miesto určenia, evidenčné číslo vozidla, skutočný dátum príchodu a meno príjemcu. Chýbajúci alebo nesprávny dátum doplňte či opravte vo vyhlásení a v kolónke 24 CMR.",
            "Vyhlásenie opečiatkujte, ak používate pečiatku, a podpíšte ho. Datujte a podpíšte kolónku 24 CMR. Oba dokumenty pošlite na kontakt dodávateľa alebo ich osobne odovzdajte pri ďalšom nákupe."),
        ["pl"] = new("Polski",
            "Informacje dla klienta",
            "Szanowny Kliencie, aby udokumentować przewóz towarów z Włoch i ich przybycie do miejsca przeznaczenia za granicą, prosimy o odesłanie oświadczenia o przewozie i odbiorze oraz CMR z datą i podpisem w polu 24.",
            "Przy sprzedaży towarów między państwami członkowskimi UE dostawca musi móc wykazać, że towary opuściły Włochy i dotarły do państwa przeznaczenia. Potwierdzenie osoby odbierającej towary pomaga udokumentować ich przybycie.",
            "Proszę sprawdzić opis i ilość towarów, miejsce przeznaczenia, numer rejestracyjny pojazdu, rzeczywistą datę przybycia i nazwisko odbiorcy. Brakującą lub błędną datę należy uzupełnić lub poprawić w oświadczeniu i polu 24 CMR.",
            "Proszę opatrzyć oświadczenie pieczęcią, jeśli jest używana, i podpisać je. Wpisać datę i podpisać pole 24 CMR. Oba dokumenty należy wysłać na adres podany przez dostawcę lub przekazać osobiście przy kolejnych zakupach."),
        ["hu"] = new("Magyar",
            "Tájékoztatás a vevőnek",
            "Tisztelt Vevő! Az áruk Olaszországból történő szállításának és külföldi rendeltetési helyükre érkezésének igazolásához kérjük, küldje vissza a szállításról és átvételről szóló nyilatkozatot, valamint a 24. rovatban dátummal és aláírással ellátott CMR-t.",
            "Az uniós tagállamok közötti áruk értékesítésekor a szállítónak igazolnia kell tudnia, hogy az áruk elhagyták Olaszországot és megérkeztek a rendeltetési tagállamba. Az átvevő megerősítése segít az érkezés dokumentálásában.",
            "Ellenőrizze az áruk leírását és mennyiségét, a rendeltetési helyet, a jármű rendszámát, a tényleges érkezési dátumot és az átvevő nevét. A hiányzó vagy hibás dátumot pótolja, illetve javítsa ki a nyilatkozaton és a CMR 24. rovatában.",
            "A nyilatkozatot bélyegezze le, ha használ bélyegzőt, és írja alá. Dátumozza és írja alá a CMR 24. rovatát. Mindkét dokumentumot küldje el a szállító által megadott elérhetőségre, vagy adja át személyesen egy következő vásárláskor."),
        ["ro"] = new("Română",
            "Informații pentru client",
            "Stimate Client, pentru a documenta transportul mărfurilor din Italia și sosirea lor la destinația din străinătate, vă rugăm să returnați declarația de transport și recepție și CMR-ul cu rubrica 24 datată și semnată.",
            "La vânzarea bunurilor între state membre ale UE, furnizorul trebuie să poată documenta că mărfurile au părăsit Italia și au ajuns în statul de destinație. Confirmarea persoanei care le-a primit ajută la documentarea sosirii.",
            "Verificați descrierea și cantitatea mărfurilor, destinația, numărul de înmatriculare, data reală a sosirii și numele persoanei care le-a primit. Completați sau corectați data în declarație și în rubrica 24 a CMR-ului.",
            "Aplicați ștampila, dacă o folosiți, și semnați declarația. Datați și semnați rubrica 24 a CMR-ului. Trimiteți ambele documente la contactul indicat de furnizor sau predați-le personal la o achiziție viitoare."),
        ["bg"] = new("Български",
            "Информация за клиента",
            "Уважаеми клиенти, за да се документира превозът на стоките от Италия и пристигането им в чуждестранното местоназначение, молим да върнете декларацията за превоз и получаване и CMR с дата и подпис в поле 24.",
            "При продажба на стоки между държави членки на ЕС доставчикът трябва да може да докаже, че стоките са напуснали Италия и са пристигнали в държавата на местоназначение. Потвърждението на получателя помага да се документира пристигането.",
            "Проверете описанието и количеството на стоките, местоназначението, регистрационния номер на превозното средство, действителната дата на пристигане и името на получателя. Попълнете или поправете датата в декларацията и в поле 24 на CMR.",
            "Поставете печат, ако използвате такъв, и подпишете декларацията. Впишете датата и подпишете поле 24 на CMR. Изпратете двата документа на посочения от доставчика адрес или ги предайте лично при следваща покупка."),
        ["el"] = new("Ελληνικά",
            "Πληροφορίες για τον πελάτη",
            "Αγαπητέ πελάτη, για την τεκμηρίωση της μεταφοράς των αγαθών από την Ιταλία και της άφιξής τους στον προορισμό του εξωτερικού, παρακαλούμε επιστρέψτε τη δήλωση μεταφοράς και παραλαβής και το CMR με ημερομηνία και υπογραφή στο πεδίο 24.",
            "Σε πωλήσεις αγαθών μεταξύ κρατών μελών της ΕΕ, ο προμηθευτής πρέπει να μπορεί να τεκμηριώσει ότι τα αγαθά έφυγαν από την Ιταλία και έφθασαν στο κράτος προορισμού. Η επιβεβαίωση του παραλήπτη βοηθά στην τεκμηρίωση της άφιξης.",
            "Ελέγξτε την περιγραφή και την ποσότητα των αγαθών, τον προορισμό, τον αριθμό κυκλοφορίας, την πραγματική ημερομηνία άφιξης και το όνομα του παραλήπτη. Συμπληρώστε ή διορθώστε την ημερομηνία στη δήλωση και στο πεδίο 24 του CMR.",
            "Σφραγίστε τη δήλωση, αν χρησιμοποιείτε σφραγίδα, και υπογράψτε την. Χρονολογήστε και υπογράψτε το πεδίο 24 του CMR. Στείλτε και τα δύο έγγραφα στην επαφή που υπέδειξε ο προμηθευτής ή παραδώστε τα προσωπικά σε επόμενη αγορά."),
        ["da"] = new("Dansk",
            "Information til kunden",
            "Kære kunde, for at dokumentere varernes transport fra Italien og deres ankomst til destinationen i udlandet beder vi dig returnere erklæringen om transport og modtagelse samt CMR med dato og underskrift i felt 24.",
            "Ved salg af varer mellem EU-medlemsstater skal leverandøren kunne dokumentere, at varerne har forladt Italien og er ankommet til bestemmelsesstaten. Modtagerens bekræftelse hjælper med at dokumentere ankomsten.",
            "Kontrollér varernes beskrivelse og antal, destination, køretøjets registreringsnummer, faktisk ankomstdato og modtagerens navn. Udfyld eller ret datoen i erklæringen og i felt 24 på CMR.",
            "Sæt stempel på erklæringen, hvis du bruger et, og underskriv den. Dater og underskriv felt 24 på CMR. Send begge dokumenter til den kontakt, som leverandøren har angivet, eller aflever dem personligt ved et senere køb."),
        ["sv"] = new("Svenska",
            "Information till kunden",
            "Bästa kund, för att dokumentera transporten av varorna från Italien och deras ankomst till destinationen utomlands ber vi dig skicka tillbaka förklaringen om transport och mottagande samt CMR med datum och underskrift i ruta 24.",
            "Vid försäljning av varor mellan EU-medlemsstater måste leverantören kunna dokumentera att varorna lämnat Italien och anlänt till destinationslandet. Mottagarens bekräftelse hjälper till att dokumentera ankomsten.",
            "Kontrollera varornas beskrivning och antal, destination, fordonets registreringsnummer, faktiskt ankomstdatum och mottagarens namn. Fyll i eller rätta datumet i förklaringen och i ruta 24 på CMR.",
            "Stämpla förklaringen om du använder stämpel och underteckna den. Datera och underteckna ruta 24 på CMR. Skicka båda dokumenten till den kontakt som leverantören anger eller lämna dem personligen vid ett senare köp."),
        ["fi"] = new("Suomi",
            "Tietoa asiakkaalle",
            "Hyvä asiakas, pyydämme palauttamaan kuljetusta ja vastaanottoa koskevan ilmoituksen sekä CMR:n, jonka kohtaan 24 on merkitty päiväys ja allekirjoitus, jotta tavaroiden kuljetus Italiasta ja saapuminen ulkomaiseen määränpäähän voidaan dokumentoida.",
            "EU:n jäsenvaltioiden välisessä tavarakaupassa toimittajan on voitava osoittaa, että tavarat lähtivät Italiasta ja saapuivat määräjäsenvaltioon. Vastaanottajan vahvistus auttaa todentamaan saapumisen.",
            "Tarkista tavaroiden kuvaus ja määrä, määränpää, ajoneuvon rekisteritunnus, todellinen saapumispäivä ja vastaanottajan nimi. Täydennä tai korjaa päiväys ilmoitukseen ja CMR:n kohtaan 24.",
            "Leimaa ilmoitus, jos käytät leimaa, ja allekirjoita se. Päivää ja allekirjoita CMR:n kohta 24. Lähetä molemmat asiakirjat toimittajan ilmoittamaan yhteystietoon tai luovuta ne henkilökohtaisesti seuraavan ostoksen yhteydessä."),
        ["et"] = new("Eesti",
            "Teave kliendile",
            "Lugupeetud klient! Kauba Itaaliast veo ja välisriigis asuvasse sihtkohta saabumise dokumenteerimiseks palume tagastada veo ja vastuvõtmise kinnitus ning CMR, mille lahter 24 on kuupäevastatud ja allkirjastatud.",
            "ELi liikmesriikide vahelise kaubamüügi korral peab tarnija suutma tõendada, et kaup lahkus Itaaliast ja jõudis sihtriiki. Vastuvõtja kinnitus aitab saabumist dokumenteerida.",
            "Kontrollige kauba kirjeldust ja kogust, sihtkohta, sõiduki registreerimisnumbrit, tegelikku saabumiskuupäeva ja vastuvõtja nime. Puuduv või vale kuupäev tuleb kinnitusel ja CMR-i lahtris 24 lisada või parandada.",
            "Kui kasutate templit, tembeldage kinnitus ja allkirjastage see. Märkige kuupäev ning allkirjastage CMR-i lahter 24. Saatke mõlemad dokumendid tarnija antud kontaktile või andke need järgmise ostu korral isiklikult üle."),
        ["lv"] = new("Latviešu",
            "Informācija klientam",
            "Cienījamais klient, lai dokumentētu preču pārvadāšanu no Itālijas un to pienākšanu ārvalsts galamērķī, lūdzam atgriezt paziņojumu par pārvadāšanu un saņemšanu, kā arī CMR ar datētu un parakstītu 24. aili.",
            "Pārdodot preces starp ES dalībvalstīm, piegādātājam jāspēj dokumentēt, ka preces izvestas no Itālijas un pienākušas galamērķa valstī. Saņēmēja apstiprinājums palīdz dokumentēt šo pienākšanu.",
            "Pārbaudiet preču aprakstu un daudzumu, galamērķi, transportlīdzekļa reģistrācijas numuru, faktisko pienākšanas datumu un saņēmēja vārdu. Trūkstošo vai nepareizo datumu ierakstiet vai labojiet paziņojumā un CMR 24. ailē.",
            "Apzīmogojiet paziņojumu, ja lietojat zīmogu, un parakstiet to. Datējiet un parakstiet CMR 24. aili. Nosūtiet abus dokumentus piegādātāja norādītajam kontaktam vai nododiet tos personīgi nākamā pirkuma laikā."),
        ["lt"] = new("Lietuvių",
            "Informacija klientui",
            "Gerbiamas kliente, kad būtų patvirtintas prekių gabenimas iš Italijos ir jų atvykimas į užsienio paskirties vietą, prašome grąžinti gabenimo ir gavimo deklaraciją bei CMR su nurodyta data ir parašu 24 laukelyje.",
            "Parduodant prekes tarp ES valstybių narių, tiekėjas turi galėti patvirtinti, kad prekės išvyko iš Italijos ir atvyko į paskirties valstybę. Gavėjo patvirtinimas padeda dokumentuoti atvykimą.",
            "Patikrinkite prekių aprašymą ir kiekį, paskirties vietą, transporto priemonės registracijos numerį, tikrąją atvykimo datą ir gavėjo vardą. Trūkstamą ar neteisingą datą įrašykite arba pataisykite deklaracijoje ir CMR 24 laukelyje.",
            "Uždėkite antspaudą, jei jį naudojate, ir pasirašykite deklaraciją. Įrašykite datą ir pasirašykite CMR 24 laukelyje. Abu dokumentus išsiųskite tiekėjo nurodytu kontaktu arba įteikite asmeniškai per kitą pirkimą."),
        ["mt"] = new("Malti",
            "Informazzjoni għall-klijent",
            "Għażiż Klijent, biex jiġi dokumentat it-trasport tal-oġġetti mill-Italja u l-wasla tagħhom fid-destinazzjoni barranija, jekk jogħġbok irritorna d-dikjarazzjoni tat-trasport u r-riċeviment flimkien mas-CMR bil-kaxxa 24 datata u ffirmata.",
            "F'bejgħ ta' oġġetti bejn Stati Membri tal-UE, il-fornitur għandu jkun jista' juri li l-oġġetti telqu mill-Italja u waslu fl-Istat tad-destinazzjoni. Il-konferma tal-persuna li rċeviethom tgħin biex tiġi dokumentata l-wasla.",
            "Iċċekkja d-deskrizzjoni u l-kwantità tal-oġġetti, id-destinazzjoni, in-numru tar-reġistrazzjoni tal-vettura, id-data reali tal-wasla u l-isem tal-persuna li rċeviethom. Imla jew ikkoreġi d-data fid-dikjarazzjoni u fil-kaxxa 24 tas-CMR.",
            "Ittimbra d-dikjarazzjoni jekk tuża timbru u ffirmaha. Poġġi d-data u ffirma l-kaxxa 24 tas-CMR. Ibgħat iż-żewġ dokumenti lill-kuntatt indikat mill-fornitur jew għaddihom personalment meta terġa' tixtri."),
        ["ga"] = new("Gaeilge",
            "Eolas don chustaiméir",
            "A Chustaiméir, chun iompar na n-earraí ón Iodáil agus a dteacht chuig an gceann scríbe thar lear a dhoiciméadú, iarrtar ort an dearbhú iompair agus fála agus an CMR, le bosca 24 dátaithe agus sínithe, a chur ar ais.",
            "I ndíolacháin earraí idir Ballstáit an AE, ní mór don soláthraí a bheith in ann a léiriú gur fhág na hearraí an Iodáil agus gur shroich siad an Ballstát cinn scríbe. Cuidíonn deimhniú an fhaighteora leis an teacht sin a dhoiciméadú.",
            "Seiceáil cur síos agus cainníocht na n-earraí, an ceann scríbe, cláruimhir na feithicle, an dáta teachta iarbhír agus ainm an fhaighteora. Cuir isteach nó ceartaigh an dáta sa dearbhú agus i mbosca 24 den CMR.",
            "Cuir stampa ar an dearbhú má úsáideann tú ceann agus sínigh é. Cuir dáta le bosca 24 den CMR agus sínigh é. Seol an dá dhoiciméad chuig an teagmhálaí a thug an soláthraí nó tabhair ar láimh iad le linn ceannacháin eile."),
    };

    /// <summary>
    /// Heading triple per language code, kept apart from Texts but keyed by the same codes with the
    /// same case-insensitive comparer. Purpose, Check and Return head the matching paragraphs of
    /// the CustomerInformationText. Any code added to Texts must be added here as well. Codes is
    /// built only from Texts, so a code listed there but missing here makes Headings throw for a
    /// language Get accepts. Both tables hold the same 24 codes today.
    /// Duplicate keys here are also overwritten silently rather than rejected.
    /// </summary>
    private static readonly Dictionary<string, (string Purpose, string Check, string Return)> SectionHeadings =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["it"] = ("Perché chiediamo questi documenti", "Prima della firma", "Restituzione"),
            ["en"] = ("Why we ask for these documents", "Before signing", "Returning the documents"),
            ["de"] = ("Warum wir diese Unterlagen anfordern", "Vor der Unterschrift", "Rücksendung"),
            ["fr"] = ("Pourquoi nous demandons ces documents", "Avant de signer", "Retour des documents"),
            ["nl"] = ("Waarom wij deze documenten vragen", "Voor ondertekening", "Terugzending"),
            ["es"] = ("Por qué solicitamos estos documentos", "Antes de firmar", "Devolución"),
            ["pt"] = ("Por que pedimos estes documentos", "Antes de assinar", "Devolução"),
            ["sl"] = ("Zakaj prosimo za ta dokumenta", "Pred podpisom", "Vrnitev dokumentov"),
            ["hr"] = ("Zašto tražimo ove dokumente", "Prije potpisa", "Vraćanje dokumenata"),
            ["cs"] = ("Proč tyto dokumenty požadujeme", "Před podpisem", "Vrácení dokumentů"),
            ["sk"] = ("Prečo žiadame tieto dokumenty", "Pred podpisom", "Vrátenie dokumentov"),
            ["pl"] = ("Dlaczego prosimy o te dokumenty", "Przed podpisaniem", "Zwrot dokumentów"),
            ["hu"] = ("Miért kérjük ezeket a dokumentumokat", "Aláírás előtt", "A dokumentumok visszaküldése"),
            ["ro"] = ("De ce solicităm aceste documente", "Înainte de semnare", "Returnarea documentelor"),
            ["bg"] = ("Защо искаме тези документи", "Преди подписване", "Връщане на документите"),
            ["el"] = ("Γιατί ζητούμε αυτά τα έγγραφα", "Πριν από την υπογραφή", "Επιστροφή των εγγράφων"),
            ["da"] = ("Hvorfor vi beder om dokumenterne", "Før underskrift", "Returnering af dokumenterne"),
            ["sv"] = ("Varför vi begär dokumenten", "Före underskrift", "Återsändande av dokumenten"),
            ["fi"] = ("Miksi pyydämme näitä asiakirjoja", "Ennen allekirjoitusta", "Asiakirjojen palauttaminen"),
            ["et"] = ("Miks me neid dokumente palume", "Enne allkirjastamist", "Dokumentide tagastamine"),
            ["lv"] = ("Kāpēc lūdzam šos dokumentus", "Pirms parakstīšanas", "Dokumentu atgriešana"),
            ["lt"] = ("Kodėl prašome šių dokumentų", "Prieš pasirašant", "Dokumentų grąžinimas"),
            ["mt"] = ("Għaliex nitolbu dawn id-dokumenti", "Qabel l-iffirmar", "Ritorn tad-dokumenti"),
            ["ga"] = ("Cén fáth a n-iarraimid na doiciméid seo", "Roimh shíniú", "Na doiciméid a chur ar ais"),
        };

    /// <summary>
    /// Returns the dictionary's live key view rather than a copy, so callers see the codes spelled
    /// exactly as written in the initializer, all in lower case. Dictionary does not document an
    /// enumeration order, so a caller that needs a stable order, for example in a language picker,
    /// must sort the codes itself. Only Texts supplies these codes, so a code that exists only in
    /// SectionHeadings never appears here.
    /// </summary>
    public static IReadOnlyCollection<string> Codes => Texts.Keys;

    /// <summary>
    /// Looks the code up with the same case-insensitive comparer as Get. For example,
    /// Headings("DE") returns the tuple ("Warum wir diese Unterlagen anfordern", "Vor der
    /// Unterschrift", "Rücksendung"). An unknown code such as "xx" reaches the throw expression and
    /// raises ArgumentOutOfRangeException with an Italian message naming the code parameter. A null
    /// code never gets that far, because Dictionary.TryGetValue throws ArgumentNullException on a
    /// null key.
    /// </summary>
    public static (string Purpose, string Check, string Return) Headings(string code)
        => SectionHeadings.TryGetValue(code, out var h)
            ? h
            : throw new ArgumentOutOfRangeException(nameof(code), "Intestazioni non disponibili.");

    /// <summary>
    /// Returns the shared record instance stored in Texts, so repeated calls with "fr", "FR" or
    /// "Fr" all yield the same French entry. An unknown code raises ArgumentOutOfRangeException
    /// with an Italian message, and Headings uses the same exception type, so one catch block can
    /// handle a bad code from either lookup. A null code makes TryGetValue throw
    /// ArgumentNullException instead. Any code returned by Codes succeeds here, because both
    /// members read the same dictionary.
    /// </summary>
    public static CustomerInformationText Get(string code)
        => Texts.TryGetValue(code, out var text)
            ? text
            : throw new ArgumentOutOfRangeException(nameof(code), "Lingua cliente non disponibile.");
}
