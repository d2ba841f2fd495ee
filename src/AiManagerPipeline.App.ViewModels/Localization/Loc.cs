/*
 * Serves UI text in English or German and keeps number and date formatting in step with the chosen
 * language. One shared instance holds the current language, and that state is changed only through
 * the Language setter. The setter switches the process and thread cultures, then raises change
 * notifications so that views bound to the indexer re-read their text under the new culture. All
 * text comes from one static table that pairs each key with an English and a German string.
 * Translate is static and takes the language as an argument, so it can run without the shared
 * state, while the indexer and T read the current language from the instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.App.Localization;

/// <summary>
/// Lightweight localization: English/German UI strings with a culture shim so
/// every <c>string.Format</c>/<c>ToString("N0")</c> on a view follows the chosen language.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// This is initialized together with the class's other static fields, and those run in textual
    /// order. The instance is therefore built while Strings is still null, so neither the
    /// constructor nor anything it calls may read Strings. Views bind to this one object, so a
    /// language change only reaches them when it is made on this instance.
    /// </summary>
    public static Loc Instance { get; } = new();

    /// <summary>
    /// This starts at the enum's default (zero) value, because nothing assigns it before the
    /// constructor runs. It is written only in the Language setter, which applies the matching
    /// culture in the same step, so the stored language and the thread culture agree.
    /// </summary>
    private AppLanguage _language;

    /// <summary>
    /// The constructor is private, so Instance is the only object of this type, and every binding
    /// and every call to T shares its language.
    /// </summary>
    private Loc()
    {
        // The culture for the starting language is applied here, so formatting matches the initial
        // value even if Language is never set. This call is needed because the setter's equality
        // guard skips ApplyCulture when the value stays the same: assigning the default language
        // later does nothing at all.
        ApplyCulture(_language);
    }

    /// <summary>
    /// Only the Language setter raises this event, three times for each real change, and never when
    /// the same language is assigned again.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Assigning this property is the single path that changes both the text language and the
    /// formatting culture, and SetLanguage forwards to it.
    /// </summary>
    public AppLanguage Language
    {
        get => _language;
        // Example: with English active, setting German stores German, switches every culture to
        // de-DE, and then raises "Item[]", "Language" and the empty name in that order. Setting
        // German a second time returns at the guard, and nothing is reapplied or raised.
        set
        {
            // Reassigning the current language skips the culture reset and all three
            // notifications, so bound views are not re-evaluated for no change.
            if (_language == value)
            {
                return;
            }

            // The field is written before any notification because listeners react by calling the
            // indexer, and the indexer reads _language. If the events were raised first, views
            // would fetch the old language's text.
            _language = value;
            // The culture is switched before the notifications so that bindings re-evaluated by
            // them format with the new culture. For example, 1234567 with "N0" shows as 1,234,567
            // under en-US and as 1.234.567 under de-DE.
            ApplyCulture(value);
            // "Item[]" is the property name that XAML bindings watch for indexer changes. Raising
            // it makes every {Binding [Key]} on this instance call the indexer again and pick up
            // the new language.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            // This notifies listeners that bind to or watch the Language property by name,
            // separately from the indexer refresh above.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
            // An empty property name tells listeners that all properties changed. It covers any
            // listener that reacts to neither of the two specific names raised above.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }

    /// <summary>Switch the active language. Raises change notifications and updates the culture.</summary>
    public void SetLanguage(AppLanguage language) => Language = language;

    /// <summary>Indexer used by XAML bindings: <c>{Binding [Xyz], Source={x:Static localization:Loc.Instance}}</c>.</summary>
    public string this[string key] => Translate(key, _language);

    /// <summary>Code-behind convenience for the active language.</summary>
    public static string T(string key) => Instance[key];

    /// <summary>Translate using the given language (pure, for tests and callers that pass the pref).</summary>
    public static string Translate(string key, AppLanguage language)
    {
        // A null key returns an empty string instead of reaching the dictionary, whose TryGetValue
        // throws ArgumentNullException for a null key. A bound view with a null key therefore
        // shows nothing rather than failing.
        if (key is null)
        {
            return string.Empty;
        }

        // The table uses ordinal comparison, so a key must match exactly, including case. For
        // example, "common_save" does not find "Common_Save" and falls through to the return
        // below.
        if (Strings.TryGetValue(key, out var translations))
        {
            // Any language other than German reads the English column.
            var value = language == AppLanguage.German ? translations.De : translations.En;
            // A null or empty German entry falls back to English. For example, ("Save", "")
            // returns "Save" for German. The English text itself is not checked, so an empty En
            // comes back as an empty string.
            return string.IsNullOrEmpty(value) ? translations.En : value;
        }

        // An unknown key is returned unchanged, in either language, so a missing entry shows its
        // raw key in the view. For example, "Nav_Foo" renders as Nav_Foo instead of blank text or
        // an exception.
        return key;
    }

    /// <summary>Mirrors the chosen language to the thread culture so <c>ToString("N0")</c> formats follow it.</summary>
    private static void ApplyCulture(AppLanguage language)
    {
        // Only German maps to de-DE, and every other enum value formats as en-US. A fresh
        // CultureInfo is created on each call, so user overrides from the OS regional settings for
        // that culture are picked up.
        var culture = language == AppLanguage.German
            ? new CultureInfo("de-DE")
            : new CultureInfo("en-US");
        // The default culture properties are process-wide. They apply to threads that have not set
        // a culture of their own, and each later call replaces the value for all such threads.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        // The UI culture is set alongside the formatting culture so that code which reads
        // CurrentUICulture sees the same language as code which formats values.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        // The calling thread is assigned explicitly so that it switches at once, even if it
        // already carried its own culture, which the defaults above would not override.
        Thread.CurrentThread.CurrentCulture = culture;
        // This completes the calling thread's switch, so its formatting culture and UI culture
        // name the same language after every call.
        Thread.CurrentThread.CurrentUICulture = culture;
    }

    /// <summary>
    /// Each key maps to an (En, De) pair that Translate reads. The table is static and exposed only
    /// as a read-only interface, so it is shared by every caller and is not modified after
    /// initialization. It is assigned after Instance in textual order, which is why nothing run
    /// from the constructor may read it. Entries go in through the indexer initializer, which
    /// assigns rather than adds, so a key written twice keeps the later pair silently instead of
    /// throwing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string En, string De)> Strings =
        new Dictionary<string, (string En, string De)>(System.StringComparer.Ordinal)
        {
            // Rules for entries: both columns of a format string must keep the same placeholders,
            // because callers pass one set of arguments whatever the language. For example,
            // Interview_PrdGenerated uses {0}, {1:0.00} and {2} in both columns, and with de-DE
            // applied the value 0.5 renders as 0,50. Interview_Progress in German gives
            // "Vollständigkeit 80 %." for 80. Identical columns, such as Brand, return the same
            // text in both languages. Trailing spaces, as in Projects_Selected, are part of the
            // returned text, and an empty German column falls back to English.
            ["App_Title"] = ("Voice-to-PRD Assistant", "Voice-to-PRD Assistant"),
            ["Brand"] = ("Voice-to-PRD", "Voice-to-PRD"),
            ["Nav_Projects"] = ("Projects", "Projekte"),
            ["Nav_Dashboard"] = ("Dashboard", "Dashboard"),
            ["Nav_Pocket"] = ("Pocket", "Pocket"),
            ["Nav_Profile"] = ("Profile", "Profil"),
            ["Nav_Settings"] = ("Settings", "Einstellungen"),
            ["Nav_Help"] = ("Help", "Hilfe"),
            ["Nav_Interview"] = ("Interview", "Interview"),
            ["Common_SignOut"] = ("Sign out", "Abmelden"),
            ["Update_Download"] = ("Download update", "Update herunterladen"),
            ["Update_Dismiss"] = ("Dismiss", "Ausblenden"),
            ["Common_Save"] = ("Save", "Speichern"),
            ["Common_Reset"] = ("Reset", "Zurücksetzen"),
            ["Common_Add"] = ("Add", "Hinzufügen"),
            ["Common_Register"] = ("Register", "Registrieren"),
            ["Common_Cancel"] = ("Cancel", "Abbrechen"),
            ["Settings_Title"] = ("Settings", "Einstellungen"),
            ["Settings_SavePrompt"] = ("Adjust settings and click Save.", "Passe die Einstellungen an und klicke auf Speichern."),
            ["Settings_Saved"] = ("Settings saved and applied.", "Einstellungen gespeichert und übernommen."),
            ["Settings_ImportProfile"] = ("Import profile…", "Profil importieren…"),
            ["Settings_ExportProfile"] = ("Export profile…", "Profil exportieren…"),
            ["Settings_Workspace"] = ("Workspace", "Arbeitsbereich"),
            ["Settings_WorkspaceHint"] = ("Folder where all projects and their Markdown artefacts are stored.", "Ordner, in dem alle Projekte und ihre Markdown-Artefakte gespeichert werden."),
            ["Settings_Language"] = ("Language", "Sprache"),
            ["Settings_Theme"] = ("Theme", "Design"),
            ["Settings_DefaultTemplate"] = ("Default template", "Standardvorlage"),
            ["Settings_MinAnswerWords"] = ("Min. answer words", "Min. Wörter je Antwort"),
            ["Settings_MinAnswerWordsHint"] = ("Answers shorter than this trigger an adaptive follow-up question.", "Kürzere Antworten lösen eine adaptive Rückfrage aus."),
            ["Settings_InterviewTopics"] = ("Interview topics", "Interview-Themen"),
            ["Settings_InterviewTopicsHint"] = ("Enable the topic blocks the interview should ask about.", "Aktiviere die Themenblöcke, die das Interview abfragen soll."),
            ["Settings_LlmSection"] = ("AI model (LLM) & GitHub account", "KI-Modell (LLM) & GitHub-Konto"),
            ["Settings_LlmSectionHint"] = ("Link your GitHub account with a personal access token (PAT with the 'models' permission) to use the GitHub Models API as the LLM. Offline mode needs no account and uses a deterministic stub.", "Verbinde dein GitHub-Konto mit einem Personal Access Token (PAT mit der Berechtigung 'models'), um die GitHub-Models-API als LLM zu nutzen. Der Offline-Modus benötigt kein Konto und verwendet einen deterministischen Platzhalter."),
            ["Settings_LlmProvider"] = ("LLM provider", "LLM-Anbieter"),
            ["Settings_Model"] = ("Model", "Modell"),
            ["Settings_GitHubToken"] = ("GitHub token (PAT)", "GitHub-Token (PAT)"),
            ["Settings_GitHubTokenHint"] = ("Paste a PAT, or reuse an authenticated GitHub CLI session via 'Use GitHub CLI' (run 'gh auth login' once).", "Füge ein PAT ein oder nutze eine authentifizierte GitHub-CLI-Sitzung über 'GitHub CLI verwenden' (einmalig 'gh auth login' ausführen)."),
            ["Settings_UseGitHubCli"] = ("Use GitHub CLI", "GitHub CLI verwenden"),
            ["Settings_ConnectGitHub"] = ("Connect GitHub", "GitHub verbinden"),
            ["Settings_TestLlm"] = ("Test LLM", "LLM testen"),
            ["Settings_LinkedAccount"] = ("Linked account: ", "Verknüpftes Konto: "),
            ["Settings_NotConnected"] = ("(not connected)", "(nicht verbunden)"),
            ["Settings_ModelsEndpoint"] = ("GitHub Models endpoint", "GitHub-Models-Endpunkt"),
            ["Settings_ModelUsageSection"] = ("Model selection & token usage", "Modellauswahl & Token-Verbrauch"),
            ["Settings_ModelUsageHint"] = ("Choose the model automatically, prefer one with automatic fallback, or fix it exactly. Set token budgets to control cost — 0 means unlimited.", "Modell automatisch wählen, eines bevorzugen (mit automatischem Fallback) oder fest vorgeben. Lege Token-Budgets zur Kostenkontrolle fest — 0 bedeutet unbegrenzt."),
            ["Settings_ModelSelectionMode"] = ("Model selection mode", "Modus der Modellauswahl"),
            ["Settings_PreferredModel"] = ("Preferred model", "Bevorzugtes Modell"),
            ["Settings_TokenLimitRun"] = ("Token limit / run", "Token-Limit / Lauf"),
            ["Settings_TokenLimitMonth"] = ("Token limit / month", "Token-Limit / Monat"),
            ["Settings_OnLimitReached"] = ("When limit reached", "Bei Erreichen des Limits"),
            ["Settings_OAuthClientId"] = ("GitHub OAuth client id (advanced)", "GitHub-OAuth-Client-ID (erweitert)"),
            ["Settings_OAuthClientIdHint"] = ("Only needed for a self-hosted / GitHub Enterprise OAuth App. Leave empty to use the built-in default. This is public (no secret).", "Nur für eine selbst gehostete / GitHub-Enterprise-OAuth-App nötig. Leer lassen, um den Standard zu verwenden. Öffentlich (kein Secret)."),
            ["Settings_PocketSection"] = ("Pocket AI (transcript source)", "Pocket AI (Transkriptquelle)"),
            ["Settings_PocketSectionHint"] = ("Connect your Pocket AI account (docs.heypocketai.com) to browse recordings and import their transcripts. Create an API key in Pocket and paste it below. The webhook secret + port enable auto-import when a new transcription finishes.", "Verbinde dein Pocket-AI-Konto (docs.heypocketai.com), um Aufnahmen zu durchsuchen und deren Transkripte zu importieren. Erstelle einen API-Schlüssel in Pocket und füge ihn unten ein. Webhook-Secret + Port ermöglichen den Auto-Import, sobald eine neue Transkription fertig ist."),
            ["Settings_PocketApiKey"] = ("Pocket API key", "Pocket-API-Schlüssel"),
            ["Settings_TestPocket"] = ("Test Pocket", "Pocket testen"),
            ["Settings_PocketBaseUrl"] = ("Pocket API base URL", "Pocket-API-Basis-URL"),
            ["Settings_WebhookSecret"] = ("Webhook signing secret", "Webhook-Signatur-Secret"),
            ["Settings_WebhookPort"] = ("Webhook port", "Webhook-Port"),
            ["Settings_AutoImportSlug"] = ("Auto-import project slug (webhook target)", "Auto-Import-Projekt-Slug (Webhook-Ziel)"),
            ["Settings_AutoImportSlugHint"] = ("When set, a verified transcription.completed webhook auto-imports the transcript into this project. Leave empty to disable auto-import.", "Wenn gesetzt, importiert ein verifizierter transcription.completed-Webhook das Transkript automatisch in dieses Projekt. Leer lassen, um den Auto-Import zu deaktivieren."),
            ["Settings_WebhookAutoStart"] = ("Start the Pocket webhook receiver automatically on app launch", "Den Pocket-Webhook-Empfänger beim Start der App automatisch starten"),
            ["Settings_WebhookAutoStartHint"] = ("When enabled, the local webhook receiver begins listening as soon as the app starts (and right after you save settings), so incoming transcriptions are captured without opening the Pocket view.", "Wenn aktiviert, beginnt der lokale Webhook-Empfänger zu lauschen, sobald die App startet (und direkt nach dem Speichern der Einstellungen), sodass eingehende Transkriptionen ohne Öffnen der Pocket-Ansicht erfasst werden."),
            ["Settings_IntegrationsSection"] = ("Ticket systems & integrations", "Ticketsysteme & Integrationen"),
            ["Settings_IntegrationsHint"] = ("Connect external systems so you can start a PRD or an enhanced bug spec straight from a ticket. Credentials are stored locally only.", "Verbinde externe Systeme, um direkt aus einem Ticket ein PRD oder eine erweiterte Bug-Spezifikation zu starten. Zugangsdaten werden nur lokal gespeichert."),
            ["Settings_JiraBaseUrl"] = ("Jira site URL", "Jira-Site-URL"),
            ["Settings_JiraEmail"] = ("Jira account email", "Jira-Konto-E-Mail"),
            ["Settings_JiraApiToken"] = ("Jira API token", "Jira-API-Token"),
            ["Settings_JiraHint"] = ("Create an API token at id.atlassian.com → Security → API tokens. Site URL looks like https://your-domain.atlassian.net.", "Erstelle ein API-Token unter id.atlassian.com → Sicherheit → API-Tokens. Die Site-URL sieht so aus: https://deine-domain.atlassian.net."),
            ["Settings_GitHubIssuesRepo"] = ("Default GitHub repository (owner/repo)", "Standard-GitHub-Repository (owner/repo)"),
            ["Settings_GitHubIssuesHint"] = ("Used by the GitHub Issues connector to resolve a bare issue number. Uses the same GitHub token as the AI model above. You can always fetch any issue via owner/repo#number.", "Wird vom GitHub-Issues-Connector genutzt, um eine reine Issue-Nummer aufzulösen. Verwendet denselben GitHub-Token wie das KI-Modell oben. Du kannst jedes Issue auch über owner/repo#Nummer abrufen."),
            ["Settings_WizApiUrl"] = ("Wiz API endpoint (GraphQL)", "Wiz-API-Endpunkt (GraphQL)"),
            ["Settings_WizAuthUrl"] = ("Wiz auth endpoint (optional)", "Wiz-Auth-Endpunkt (optional)"),
            ["Settings_WizClientId"] = ("Wiz client ID", "Wiz-Client-ID"),
            ["Settings_WizClientSecret"] = ("Wiz client secret", "Wiz-Client-Secret"),
            ["Settings_WizHint"] = ("Create a service account in Wiz (Settings → Service Accounts) with read access. The API endpoint is shown in the Wiz console (e.g. https://api.us1.app.wiz.io/graphql). Leave the auth endpoint blank to use the default. A Wiz security issue is imported as an enhanced remediation spec.", "Erstelle in Wiz ein Dienstkonto (Einstellungen → Service Accounts) mit Lesezugriff. Der API-Endpunkt wird in der Wiz-Konsole angezeigt (z. B. https://api.us1.app.wiz.io/graphql). Lass den Auth-Endpunkt leer, um den Standard zu verwenden. Ein Wiz-Sicherheitsissue wird als erweiterte Behebungs-Spezifikation importiert."),
            ["Settings_LicensingSection"] = ("Licensing & updates", "Lizenzierung & Updates"),
            ["Settings_LicensingHint"] = ("URL of the licensing/SaaS server used to activate your license key (on the Profile page) and to check for application updates. Leave empty to disable both. Self-hosters can point at their own deployment.", "URL des Lizenz-/SaaS-Servers zum Aktivieren deines Lizenzschlüssels (auf der Profilseite) und zur Prüfung auf App-Updates. Leer lassen, um beides zu deaktivieren. Selbst-Hoster können auf ihre eigene Instanz verweisen."),
            ["Settings_LicenseServerUrl"] = ("License server URL", "Lizenzserver-URL"),
            ["Settings_UpdateChannel"] = ("Update channel", "Update-Kanal"),
            ["Settings_UpdateChannelHint"] = ("Which release channel to check for updates (e.g. stable, beta).", "Welcher Release-Kanal auf Updates geprüft wird (z. B. stable, beta)."),
            ["Projects_Title"] = ("Projects", "Projekte"),
            ["Projects_Template"] = ("Template", "Vorlage"),
            ["Projects_NewNameTooltip"] = ("New project name", "Name des neuen Projekts"),
            ["Projects_TagsTooltip"] = ("Optional tags, comma-separated", "Optionale Tags, durch Kommas getrennt"),
            ["Projects_Selected"] = ("Selected: ", "Ausgewählt: "),
            ["Projects_None"] = ("(none)", "(keins)"),
            ["Projects_RepoSection"] = ("Reference repository (context)", "Referenz-Repository (Kontext)"),
            ["Projects_RepoUrl"] = ("URL", "URL"),
            ["Projects_RepoLocalPath"] = ("Local path", "Lokaler Pfad"),
            ["Projects_RepoBranch"] = ("Branch", "Branch"),
            ["Projects_SaveImportContext"] = ("Save & Import Context", "Speichern & Kontext importieren"),
            ["Projects_Transcript"] = ("Transcript", "Transkript"),
            ["Projects_ImportTranscript"] = ("Import Transcript", "Transkript importieren"),
            ["Projects_InterviewQuestions"] = ("Interview Questions", "Interview-Fragen"),
            ["Projects_AddFollowUps"] = ("Add Follow-ups", "Rückfragen ergänzen"),
            ["Projects_ExportInterview"] = ("Export Interview", "Interview exportieren"),
            ["Projects_GeneratePrd"] = ("Generate PRD", "PRD erzeugen"),
            ["Projects_RunAutonomous"] = ("Run Autonomous", "Autonom ausführen"),
            ["Projects_ColTopic"] = ("Topic", "Thema"),
            ["Projects_ColQuestion"] = ("Question", "Frage"),
            ["Projects_ColAnswer"] = ("Answer", "Antwort"),
            ["Projects_StartInterview"] = ("Start Guided Interview", "Geführtes Interview starten"),
            ["Interview_Title"] = ("Guided Interview", "Geführtes Interview"),
            ["Interview_NoProject"] = ("Import a transcript and start the guided interview from Projects.", "Importiere ein Transkript und starte das geführte Interview über die Projekte."),
            ["Interview_HeaderFor"] = ("Guided interview — {0}", "Geführtes Interview — {0}"),
            ["Interview_HeaderTopic"] = ("{0} — {1}", "{0} — {1}"),
            ["Interview_Intro"] = ("I analysed your transcript. I'll only ask about what's still missing — one question at a time. Answer in your own words, or skip a question.", "Ich habe dein Transkript analysiert. Ich frage nur nach dem, was noch fehlt — eine Frage nach der anderen. Antworte in eigenen Worten oder überspringe eine Frage."),
            ["Interview_AnswerPlaceholder"] = ("Type your answer…", "Gib deine Antwort ein…"),
            ["Interview_Send"] = ("Send", "Senden"),
            ["Interview_Skip"] = ("Skip", "Überspringen"),
            ["Interview_Skipped"] = ("Skipped: {0}", "Übersprungen: {0}"),
            ["Interview_Completeness"] = ("Completeness", "Vollständigkeit"),
            ["Interview_Complete"] = ("All set — the interview is complete at {0}% completeness. You can export it or generate the PRD.", "Fertig — das Interview ist zu {0} % vollständig. Du kannst es exportieren oder das PRD erzeugen."),
            ["Interview_CompleteStatus"] = ("Interview complete.", "Interview abgeschlossen."),
            ["Interview_Progress"] = ("Completeness {0}%.", "Vollständigkeit {0} %."),
            ["Interview_Export"] = ("Export Interview", "Interview exportieren"),
            ["Interview_GeneratePrd"] = ("Generate PRD", "PRD erzeugen"),
            ["Interview_Exported"] = ("Interview exported to {0}", "Interview exportiert nach {0}"),
            ["Interview_ExportFailed"] = ("Export failed:", "Export fehlgeschlagen:"),
            ["Interview_PrdGenerated"] = ("PRD generated: {0} artefact(s), completeness {1:0.00}, {2} critic finding(s).", "PRD erzeugt: {0} Artefakt(e), Vollständigkeit {1:0.00}, {2} Kritikpunkt(e)."),
            ["Interview_PrdFailed"] = ("PRD generation failed:", "PRD-Erzeugung fehlgeschlagen:"),
            ["Nav_Integrations"] = ("Integrations", "Integrationen"),
            ["Integrations_Title"] = ("Ticket systems & integrations", "Ticketsysteme & Integrationen"),
            ["Integrations_Subtitle"] = ("Start from a ticket: pull an issue or bug from an external system and turn it into a PRD or an enhanced engineering spec.", "Mit einem Ticket starten: Hol ein Issue oder einen Bug aus einem externen System und mach daraus ein PRD oder eine erweiterte technische Spezifikation."),
            ["Integrations_Source"] = ("Source", "Quelle"),
            ["Integrations_TargetProject"] = ("Target project", "Zielprojekt"),
            ["Integrations_Identifier"] = ("Item id", "Element-ID"),
            ["Integrations_Fetch"] = ("Fetch", "Abrufen"),
            ["Integrations_SearchLabel"] = ("Search (optional)", "Suche (optional)"),
            ["Integrations_Search"] = ("Search", "Suchen"),
            ["Integrations_Mode"] = ("Produce", "Erzeugen"),
            ["Integrations_ModePrd"] = ("PRD", "PRD"),
            ["Integrations_ModeBugSpec"] = ("Enhanced bug spec", "Erweiterte Bug-Spezifikation"),
            ["Integrations_Import"] = ("Import into project", "In Projekt importieren"),
            ["Integrations_Results"] = ("Results", "Ergebnisse"),
            ["Integrations_Ready"] = ("Ready", "Bereit"),
            ["Integrations_NeedsSetup"] = ("Needs setup", "Einrichtung nötig"),
            ["Integrations_Intro"] = ("Choose a source, then fetch an item by id or search for one.", "Wähle eine Quelle und rufe dann ein Element per ID ab oder suche danach."),
            ["Integrations_Fetching"] = ("Fetching item…", "Element wird abgerufen…"),
            ["Integrations_Searching"] = ("Searching…", "Suche läuft…"),
            ["Integrations_Fetched"] = ("Loaded {0}. Choose a mode and import.", "{0} geladen. Modus wählen und importieren."),
            ["Integrations_Found"] = ("Found {0} item(s). Pick one and import.", "{0} Element(e) gefunden. Auswählen und importieren."),
            ["Integrations_NoResults"] = ("No matching items found.", "Keine passenden Elemente gefunden."),
            ["Integrations_Imported"] = ("Imported {0} as {1} into '{2}'.", "{0} als {1} in '{2}' importiert."),
            ["Integrations_FetchFailed"] = ("Fetch failed: {0}", "Abruf fehlgeschlagen: {0}"),
            ["Integrations_SearchFailed"] = ("Search failed: {0}", "Suche fehlgeschlagen: {0}"),
            ["Integrations_ImportFailed"] = ("Import failed: {0}", "Import fehlgeschlagen: {0}"),
            ["Integrations_NotConfigured"] = ("{0} is not configured. Set it up in {1}.", "{0} ist nicht konfiguriert. Richte es unter {1} ein."),
            ["Integrations_NoConnector"] = ("No connector selected.", "Kein Connector ausgewählt."),
            ["Dashboard_Title"] = ("Dashboard", "Dashboard"),
            ["Dashboard_RefreshReindex"] = ("Refresh / Reindex", "Aktualisieren / Neu indizieren"),
            ["Dashboard_SearchTooltip"] = ("Search requirement text across all projects", "Anforderungstext über alle Projekte durchsuchen"),
            ["Dashboard_TagFilterTooltip"] = ("Optional tag filter", "Optionaler Tag-Filter"),
            ["Common_Search"] = ("Search", "Suchen"),
            ["Dashboard_Projects"] = ("Projects", "Projekte"),
            ["Dashboard_ColName"] = ("Name", "Name"),
            ["Dashboard_ColStatus"] = ("Status", "Status"),
            ["Dashboard_ColRequirements"] = ("Requirements", "Anforderungen"),
            ["Dashboard_ColInterviews"] = ("Interviews", "Interviews"),
            ["Dashboard_ColTranscripts"] = ("Transcripts", "Transkripte"),
            ["Dashboard_SearchResults"] = ("Search results", "Suchergebnisse"),
            ["Dashboard_Requirements"] = ("Requirements", "Anforderungen"),
            ["Dashboard_ColProject"] = ("Project", "Projekt"),
            ["Dashboard_ColId"] = ("Id", "ID"),
            ["Dashboard_ColContent"] = ("Content", "Inhalt"),
            ["Dashboard_NextActions"] = ("AI Product OS — recommended next actions", "AI Product OS — empfohlene nächste Schritte"),
            ["Dashboard_Backlog"] = ("Backlog", "Backlog"),
            ["Dashboard_ColAction"] = ("Action", "Aktion"),
            ["Dashboard_ColPriority"] = ("Priority", "Priorität"),
            ["Dashboard_ColReason"] = ("Reason", "Begründung"),
            ["Dashboard_TokenUsage"] = ("Token usage — this month", "Token-Verbrauch — diesen Monat"),
            ["Dashboard_TokenUsageTotal"] = ("Token usage — this month · total: ", "Token-Verbrauch — diesen Monat · gesamt: "),
            ["Dashboard_ByModel"] = ("By model", "Nach Modell"),
            ["Dashboard_TotalTokens"] = ("Total tokens this month: ", "Tokens gesamt diesen Monat: "),
            ["Dashboard_ColModel"] = ("Model", "Modell"),
            ["Dashboard_ColTokens"] = ("Tokens", "Tokens"),
            ["Profile_Title"] = ("Your profile & accounts", "Dein Profil & Konten"),
            ["Profile_Intro"] = ("This is your personal profile for this installation. Each user who installs the app configures their own identity and their own GitHub and Pocket AI credentials here — nothing is shared between machines. Credentials are stored locally in your user profile only.", "Dies ist dein persönliches Profil für diese Installation. Jeder Nutzer, der die App installiert, konfiguriert hier seine eigene Identität sowie seine eigenen GitHub- und Pocket-AI-Zugangsdaten — nichts wird zwischen Rechnern geteilt. Zugangsdaten werden nur lokal in deinem Benutzerprofil gespeichert."),
            ["Profile_Identity"] = ("Identity", "Identität"),
            ["Profile_DisplayName"] = ("Display name", "Anzeigename"),
            ["Profile_Email"] = ("Email (optional)", "E-Mail (optional)"),
            ["Profile_GitHubAccount"] = ("GitHub account", "GitHub-Konto"),
            ["Profile_SignedInAs"] = ("Signed in as ", "Angemeldet als "),
            ["Profile_NeedsModelsScope"] = ("This session has no 'models' scope. Sign out and sign in again to use the GitHub Models LLM.", "Diese Sitzung hat keinen 'models'-Scope. Melde dich ab und wieder an, um das GitHub-Models-LLM zu nutzen."),
            ["Profile_GitHubIntro"] = ("You are signed in via the in-app GitHub login (device flow). The token below is an optional advanced fallback: link a personal access token (PAT with the 'models' permission), or reuse an authenticated GitHub CLI session via 'Use GitHub CLI' (run 'gh auth login' once).", "Du bist über die App-interne GitHub-Anmeldung (Device Flow) angemeldet. Das Token unten ist ein optionaler Fallback: verknüpfe ein Personal Access Token (PAT mit 'models'-Berechtigung) oder nutze eine authentifizierte GitHub-CLI-Sitzung über 'GitHub CLI verwenden' (einmalig 'gh auth login' ausführen)."),
            ["Profile_PocketAccount"] = ("Pocket AI account", "Pocket-AI-Konto"),
            ["Profile_PocketIntro"] = ("Create an API key in Pocket AI (docs.heypocketai.com) and paste it here to browse and import your recordings' transcripts.", "Erstelle einen API-Schlüssel in Pocket AI (docs.heypocketai.com) und füge ihn hier ein, um die Transkripte deiner Aufnahmen zu durchsuchen und zu importieren."),
            ["Profile_PocketAdvanced"] = ("Advanced Pocket options (base URL, webhook secret/port, auto-import project) are on the Settings page.", "Erweiterte Pocket-Optionen (Basis-URL, Webhook-Secret/-Port, Auto-Import-Projekt) findest du auf der Einstellungsseite."),
            ["Profile_License"] = ("License", "Lizenz"),
            ["Profile_LicenseIntro"] = ("Buy a plan on the web portal, then paste your license key here and click Register to activate this device. Set the license server URL in Settings first.", "Kaufe einen Plan im Web-Portal, füge dann deinen Lizenzschlüssel hier ein und klicke auf Registrieren, um dieses Gerät zu aktivieren. Setze zuvor die Lizenzserver-URL in den Einstellungen."),
            ["Profile_LicenseKeyLabel"] = ("License key (AMP-XXXXX-XXXXX-XXXXX-XXXXX)", "Lizenzschlüssel (AMP-XXXXX-XXXXX-XXXXX-XXXXX)"),
            ["Pocket_Title"] = ("Pocket AI transcripts", "Pocket-AI-Transkripte"),
            ["Pocket_Intro"] = ("Browse recordings from your Pocket AI account, tick the ones you want, and import their transcripts into a project. Configure the API key and webhook in Settings.", "Durchsuche Aufnahmen deines Pocket-AI-Kontos, wähle die gewünschten aus und importiere ihre Transkripte in ein Projekt. Konfiguriere den API-Schlüssel und den Webhook in den Einstellungen."),
            ["Pocket_LoadRecordings"] = ("Load recordings", "Aufnahmen laden"),
            ["Pocket_TargetProject"] = ("Target project:", "Zielprojekt:"),
            ["Pocket_ImportSelected"] = ("Import selected", "Auswahl importieren"),
            ["Pocket_WebhookSection"] = ("Auto-import via webhook", "Auto-Import über Webhook"),
            ["Pocket_WebhookHint"] = ("Start a local receiver that auto-imports a transcript when Pocket fires 'transcription.completed'. Set the webhook secret and auto-import project slug in Settings, then point Pocket at the endpoint below (via a tunnel or automation relay).", "Starte einen lokalen Empfänger, der ein Transkript automatisch importiert, wenn Pocket 'transcription.completed' auslöst. Setze das Webhook-Secret und den Auto-Import-Projekt-Slug in den Einstellungen und verweise Pocket dann auf den Endpunkt unten (über einen Tunnel oder Automatisierungs-Relay)."),
            ["Login_Title"] = ("Sign in to Voice-to-PRD", "Bei Voice-to-PRD anmelden"),
            ["Login_Subtitle"] = ("Authorize this app with your GitHub account to continue.", "Autorisiere diese App mit deinem GitHub-Konto, um fortzufahren."),
            ["Login_Button"] = ("Login with GitHub", "Mit GitHub anmelden"),
            ["Login_OneTimeCode"] = ("Your one-time code", "Dein Einmalcode"),
            ["Login_CopyCode"] = ("Copy code", "Code kopieren"),
            ["Login_OpenBrowser"] = ("Open browser", "Browser öffnen"),
            ["Login_Footer"] = ("Device flow • no password is entered in this app • the token is stored encrypted per Windows user (DPAPI).", "Device Flow • in dieser App wird kein Passwort eingegeben • das Token wird pro Windows-Benutzer verschlüsselt gespeichert (DPAPI)."),
            ["Help_Title"] = ("Help & guide", "Hilfe & Anleitung"),
            ["Help_Subtitle"] = ("How every page works, plus a step-by-step tour of the whole workflow.", "Wie jede Seite funktioniert, plus eine Schritt-für-Schritt-Tour durch den gesamten Ablauf."),
            ["Help_StartTour"] = ("Start guided tour", "Geführte Tour starten"),
            ["Help_Skip"] = ("Skip", "Überspringen"),
            ["Help_Finish"] = ("Finish", "Fertig"),
            ["Help_Next"] = ("Next", "Weiter"),
            ["Help_Back"] = ("Back", "Zurück"),
        };
}
