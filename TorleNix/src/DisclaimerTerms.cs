/*
 * Holds the acceptance terms as two fixed texts, one Italian and one Chinese, plus the version
 * identifier that the acceptance store records. Callers pick a language with a single flag. The
 * texts are raw string literals, so their line breaks and punctuation reach the caller exactly as
 * written.
 */
namespace TorleNix;
public static class DisclaimerTerms
{
    /// <summary>
    /// The same identifier is written into the header line of both texts below. It is also the
    /// value SaveTo stores with each acceptance. Changing the terms therefore means updating the
    /// constant and both headers together.
    /// </summary>
    public const string Version="2026-10-12.2";
    /// <summary>
    /// False selects Italian, so Italian is the default language for any caller that passes false.
    /// </summary>
    public static string Text(bool chinese)=>chinese?Chinese:Italian;
    /// <summary>
    /// The closing delimiter sits at column zero, so no indentation is trimmed. The line breaks
    /// directly after the opening and before the closing delimiter are not part of the value. The
    /// text has ten numbered clauses plus clause 2-bis. Its last paragraph asks for a separate
    /// confirmation of clauses 6, 8 and 9.
    /// </summary>
    public static string Italian=>
"""
CONDIZIONI D'USO, LICENZA E RESPONSABILITÀ
BradeTor Srl — versione 2026-10-12.2

1. Oggetto. BradeTor Srl concede l'uso dell'applicazione durante la validità della licenza base incorporata o di una licenza annuale sottoscritta, quale strumento di supporto alla lettura di fatture elettroniche XML e alla predisposizione di bozze di dichiarazioni e lettere di vettura. Il programma non certifica la regolarità di un'operazione, non sostituisce gli accertamenti richiesti ai soggetti interessati e non costituisce consulenza fiscale o legale riferita al caso concreto. L'eventuale incarico professionale conferito a BradeTor Srl è distinto dalla presente licenza e dalla relativa assistenza software.

2. Licenza base, licenza annuale e assistenza. La licenza base incorporata consente l'uso di TorleNix senza attivazione individuale fino al 31 gennaio 2027 incluso. Dal 1° febbraio 2027 l'uso richiede una licenza annuale per PC valida; un codice annuale valido può essere attivato anche prima di tale data e prevale sulla licenza base. La licenza base non comprende assistenza individuale, salvo distinto accordo. Durata, corrispettivo, modalità di rinnovo e dispositivi autorizzati della licenza annuale sono indicati nell'offerta o nella conferma di licenza. Il canone annuale comprende l'assistenza relativa all'utilizzo dell'applicazione, erogata tramite i recapiti comunicati da BradeTor Srl; la consulenza riferita a singole operazioni richiede un distinto incarico professionale. La licenza è non esclusiva e non trasferisce diritti di proprietà intellettuale. Senza preventiva autorizzazione scritta non sono consentite la cessione della licenza, la copia o distribuzione del programma a terzi, la modifica dell'applicazione, la diffusione di versioni alterate o la rimozione dei riferimenti al titolare. Il divieto non riguarda la correzione dei documenti prodotti per adeguarli ai fatti. Restano esercitabili le facoltà che la legge riconosce inderogabilmente al legittimo utilizzatore. L'eseguibile di assistenza remota «Supremo Studio.exe» è un prodotto distinto di Nanosystems S.r.l.: la presente licenza non attribuisce diritti su tale prodotto, il cui uso e la cui distribuzione restano soggetti alle condizioni del produttore e ai diritti del titolare del profilo personalizzato.

2-bis. Attivazione e verifica. La licenza base è incorporata nel programma e non è legata a uno specifico PC. Ogni licenza annuale autorizza invece un solo PC fino alla scadenza comunicata. L'attivazione ordinaria e la verifica del rinnovo avvengono tramite Keygen: l'applicazione trasmette a tale servizio il codice di licenza e un identificativo derivato dal PC, e verifica le risposte e i certificati firmati. Un certificato valido permette l'uso senza collegamento per non oltre sette giorni dalla sua emissione e comunque non oltre la scadenza annuale. In caso di indisponibilità del servizio può essere usato un codice di emergenza firmato da BradeTor Srl e verificato localmente; i codici offline già emessi rimangono utilizzabili. Un rifiuto autenticato dal servizio per scadenza, sospensione o PC non autorizzato prevale sui certificati conservati e sui codici di emergenza fino a una successiva verifica online positiva. La sostituzione del PC o la reinstallazione di Windows può richiedere il trasferimento o la riattivazione della licenza.

3. Dati e verifiche. Prima dell'uso, della firma, della trasmissione e della conservazione dei documenti, l'utilizzatore è tenuto a verificare la veridicità, la completezza e la correttezza formale e sostanziale della fattura XML e dei dati inseriti o ricavati dal programma, inclusi identità delle parti, ID IVA, natura dell'operazione, merci, quantità, date, luoghi, targa, colli e pagamento. Le difformità devono essere corrette nella fonte e nei documenti. Il programma non rettifica l'XML; ogni normalizzazione temporanea dell'ID IVA richiede una verifica indipendente e l'eventuale rettifica della fattura prima della trasmissione all'Agenzia delle Entrate.

4. IVA e VIES. Il controllo locale accerta soltanto la struttura del numero IVA. L'esito VIES si riferisce al numero interrogato e al momento della richiesta; non attesta, da solo, la spettanza del trattamento IVA né la realtà del trasporto. L'indisponibilità del servizio, un risultato favorevole o un suggerimento di correzione non dispensano dalle verifiche ulteriori e dagli adempimenti richiesti per il caso concreto.

5. Documenti di trasporto. I PDF sono bozze compilate in base alle informazioni disponibili; non dimostrano, per il solo fatto della generazione, la spedizione, l'arrivo, la data effettiva del ricevimento, la sottoscrizione, l'esistenza di un contratto di trasporto o l'applicabilità della Convenzione CMR. La dichiarazione va sottoscritta soltanto dopo l'effettivo arrivo delle merci. Data di arrivo, campo 24 del CMR e ogni altro dato prestampato devono essere corretti quando non corrispondono ai fatti. L'utilizzatore acquisisce le firme e conserva le altre prove necessarie.

6. Versione e aggiornamenti. TorleNix può interrogare il sito www.bradetor.example/aggiornamenti/ all'avvio e su richiesta dell'utilizzatore per conoscere e scaricare versioni pubblicate dell'applicazione, senza trasmettere il codice di licenza. Il download è sottoposto a verifica crittografica della firma dell'indice e dell'impronta del file; su conferma dell'utilizzatore un modulo separato chiude l'applicazione, installa l'archivio verificato e la riavvia, conservando una copia della versione precedente. La disponibilità di tale funzione non implica che le regole, le traduzioni o i modelli siano aggiornati in tempo reale. La connessione a VIES serve esclusivamente alla verifica dell'ID IVA. L'eseguibile Supremo, avviato solo su richiesta, è un prodotto distinto la cui gestione degli aggiornamenti dipende dal produttore. L'assistenza compresa nella licenza annuale non comporta un adeguamento automatico del programma a modifiche normative, orientamenti interpretativi, prassi amministrative o variazioni della modulistica. L'utilizzatore verifica l'attualità delle regole e dei modelli prima di ciascun impiego e provvede a installare le versioni rese disponibili. I titolari di licenza annuale e i clienti di BradeTor Srl saranno informati tempestivamente, tramite i recapiti comunicati o i consueti canali del rapporto professionale, delle modifiche rilevanti per l'uso dell'applicazione di cui lo Studio venga a conoscenza. Restano ferme le prestazioni di assistenza pattuite e gli obblighi inderogabili relativi ai contenuti e servizi digitali.

7. Obblighi dell'utilizzatore. La scelta di usare i documenti, l'individuazione del regime IVA, gli adempimenti contabili, fiscali, doganali e di trasporto, la correzione e trasmissione delle fatture, la verifica delle traduzioni, la sottoscrizione e la conservazione competono all'utilizzatore. In presenza di dati incerti, incongruenze o mutamenti delle regole, l'utilizzatore sospende l'impiego dei risultati fino alle necessarie verifiche.

8. Fornitura del programma. Il software è messo a disposizione nello stato in cui si trova, senza promessa di continuità di funzionamento, assenza di errori, aggiornamento, idoneità a uno specifico scopo o accettazione dei documenti da parte di autorità e terzi. Servizi esterni, incluso VIES, possono non essere disponibili. L'utilizzatore conserva copie dei propri dati e controlla completezza e leggibilità dei PDF prima dell'uso.

9. Ripartizione della responsabilità. BradeTor Srl non risponde delle contestazioni, dei recuperi d'imposta, dell'IVA, delle sanzioni, degli interessi, dei ritardi, delle perdite economiche e degli altri pregiudizi riconducibili a dati d'origine o immessi inesatti, a documenti non verificati o non conformi ai fatti, a traduzioni o normalizzazioni non controllate, a esiti o indisponibilità di servizi esterni, a mancata firma o conservazione delle prove, all'uso di una versione non aggiornata, oppure a modifiche normative, interpretative o della modulistica intervenute dopo il rilascio della versione utilizzata. Resta esclusa ogni garanzia che il risultato sia formalmente o sostanzialmente corretto per una specifica operazione.

10. Responsabilità non escludibili. La clausola 9 non opera per fatti imputabili a BradeTor Srl a titolo di dolo o colpa grave, né per violazione di obblighi derivanti da norme di ordine pubblico. Restano salvi gli altri diritti inderogabili eventualmente spettanti all'utilizzatore, compresi quelli riconosciuti al consumatore. L'eventuale inefficacia di una previsione non pregiudica le altre.

L'accesso all'applicazione richiede l'accettazione delle presenti condizioni e una conferma separata delle clausole 6, 8 e 9. Qualora per una specifica clausola sia prescritta un'approvazione scritta, la conferma nell'interfaccia non la sostituisce.
""";
    /// <summary>
    /// Follows the Italian text clause by clause, with the same numbering, including 2-bis, and the
    /// same final paragraph. References such as clause 9 in clause 10, or the separate confirmation
    /// of clauses 6, 8 and 9, therefore point to matching content in either language.
    /// </summary>
    public static string Chinese=>
"""
使用条款、许可及责任分配
BradeTor Srl — 版本 2026-10-12.2

1. 用途。BradeTor Srl 在内置基础许可或已订购年度许可的有效期内提供本应用，用于辅助读取电子发票 XML 以及拟制声明和国际货运单草稿。软件不证明交易合规，不替代相关人员的核查，也不构成针对具体事项的税务或法律意见。就具体交易提供的专业服务须另行委托，与本许可及软件使用支持相区别。

2. 基础许可、年度许可与支持。内置基础许可无需单独激活，可使用 TorleNix 至 2027 年 1 月 31 日（含当日）。自 2027 年 2 月 1 日起，继续使用须持有适用于该电脑的有效年度许可；年度许可也可提前激活，激活后优先适用。基础许可不包含个人使用支持，另有约定的除外。年度许可的期限、费用、续订方式及获准使用的设备以报价或许可确认文件为准。年度费用包含本应用的使用支持，支持渠道由 BradeTor Srl 告知；针对具体交易的专业咨询须另行委托。本许可为非独占许可，不转让知识产权。未经事先书面授权，不得转让许可、向第三方复制或传播软件、修改应用、传播修改版或删除权利人信息。为使生成文件符合实际情况而修改文件不受此限制。合法用户依法享有且不得排除的权利不受影响。随附的远程协助程序“Supremo Studio.exe”是 Nanosystems S.r.l. 的独立产品；本许可不授予该产品的任何权利，其使用和传播须遵守制造商的条款及定制版本权利人的授权。

2-bis. 激活与验证。基础许可内置于程序中，不与特定电脑绑定。年度许可证仅授权一台电脑使用，至约定到期日止。通常通过 Keygen 激活并检查续订：应用向该服务传送许可证代码及由电脑生成的标识，并核验签名响应和证书。有效证书可在离线状态下使用，但自签发起不超过七天，且不得超过年度许可到期日。服务不可用时，可使用由 BradeTor Srl 签发并在本地验证的应急代码；先前签发的离线代码继续可用。服务发出的可信签名响应如确认许可证到期、暂停或电脑未获授权，在下一次成功在线验证前优先于已保存的证书和应急代码。更换电脑或重装 Windows 可能需要转移或重新激活许可证。

3. 资料与核查。使用、签署、提交或保存文件前，用户须核实原始 XML、输入资料及软件提取内容的真实性、完整性及形式和实质准确性，包括交易双方身份、增值税识别号、交易性质、货物、数量、日期、地点、车牌、包裹件数及付款方式。发现差异时应更正原始资料及文件。软件不会修改 XML；临时税号规范化仍须独立核实，并在向意大利税务局提交前视情况更正发票。

4. 增值税与 VIES。本地检查仅核对税号结构。VIES 结果仅针对查询号码及查询时点，本身不能证明增值税处理正确或运输确已发生。服务不可用、查询结果有效或软件提出纠正建议，均不能免除具体交易所需的进一步核查及义务。

5. 运输文件。PDF 仅依据现有资料拟制草稿；文件的生成本身不能证明发货、到货、实际收货日期、签署、运输合同的存在或 CMR 公约的适用。声明仅可在货物实际到达后签署。实际到货日期、CMR 第 24 栏及其他预印资料与事实不符时须更正。用户负责取得签名并保存其他必要证据。

6. 版本与更新。TorleNix 可在启动时及用户要求时访问 www.bradetor.example/aggiornamenti/，查询并下载已发布的应用版本，而不发送许可证代码。下载时会验证更新索引的签名和文件校验值；经用户确认后，独立更新模块关闭应用、安装已验证的压缩包并重新启动，同时保留旧版本备份。该功能并不意味着规则、译文或表格实时更新。连接 VIES 仅用于核验增值税识别号。Supremo 是仅在用户要求时启动的独立产品，其更新由制造商决定。年度许可包含的支持不意味着软件会自动适应法律法规、解释立场、行政实务或表格变化。用户每次使用前应核实规则和表格是否仍然适用，并安装已提供的新版本。BradeTor Srl 获悉影响本应用使用的重大变化后，将通过所提供的联系方式或通常的专业服务渠道及时通知年度许可持有人及本所客户。约定的软件支持及数字内容或服务的强制性法定义务不受影响。

7. 用户义务。是否使用文件、适用何种增值税制度、会计税务海关及运输义务、发票更正与提交、译文核查、签署和保存，均由用户负责。资料不明、相互矛盾或规则发生变化时，用户应暂停使用结果，直至完成必要核查。

8. 软件提供方式。软件按现状提供，不承诺持续可用、无错误、保持更新、适合特定用途，亦不保证主管机关或第三方接受所生成文件。包括 VIES 在内的外部服务可能不可用。用户应备份资料，并在使用前检查 PDF 是否完整清晰。

9. 责任分配。对于因原始或输入资料不准确、文件未经核查或与事实不符、译文或规范化结果未经确认、外部服务结果或中断、未签署或保存证据、使用过期版本，以及版本发布后法律、解释或表格发生变化所引起的争议、补缴税款、增值税、罚款、利息、延误、经济损失或其他损害，BradeTor Srl 不承担责任。软件结果不保证适用于具体交易，也不保证其形式或实质正确性。

10. 不得排除的责任。第 9 条不适用于 BradeTor Srl 的故意或重大过失，也不适用于违反公共秩序规范所产生义务的情形。用户依法享有的其他强制性权利，包括消费者权利，均不受影响。某条款无效不影响其他条款的效力。

使用应用前须接受本条款，并分别确认第 6、8、9 条。如某条款依法需要书面特别批准，应用内的勾选不能代替该批准。
""";
}
