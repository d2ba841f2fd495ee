/*
 * Builds five fixed starter templates, each returned by a parameterless static factory whose
 * expression body creates a new FlowTemplate on every call, so no instance is shared between
 * callers. Every template pairs identity and output metadata (Id, Name, Industry, Description,
 * OutputFileName) with exactly two FlowSection entries, and each section holds two or three
 * FlowField entries. Each field sets a Type and an ExtractionHint phrase that reads as a short
 * noun description, plus a Keywords cue list of single words and short phrases. Help and Options
 * are never set here, so they keep their empty defaults, and no field uses the Choice type that
 * Options serves.
 */
namespace AiManagerPipeline.Core.Flows;

/// <summary>
/// The starter <see cref="FlowTemplate"/>s that ship with the app. They are ordinary
/// templates; these are the known-good defaults and worked examples of what a template looks like.
/// </summary>
public static class BuiltInFlowTemplates
{
    /// <summary>
    /// Software one-pager with two required fields, product-name and problem, both in the overview
    /// section. Every field in the scope section is an optional List. Its keywords include
    /// multi-word phrases such as "want to", "so that" and "able to", since FlowField treats a
    /// segment matching any keyword as able to fill the field.
    /// </summary>
    public static FlowTemplate SoftwarePrdLite() => new()
    {
        Id = "software-prd-lite",
        Name = "Product Requirements (one-pager)",
        Industry = "Software",
        Description = "A concise product requirements one-pager filled from a discovery recording.",
        OutputFileName = "prd-lite.md",
        Sections = new[]
        {
            new FlowSection
            {
                // Section Key and Title are independent, and field Keys are a separate namespace
                // from section Keys. The audience field sets no Required, so it takes the bool
                // default of false and can stay empty without breaking the required-field rule.
                Key = "overview",
                Title = "Overview",
                Fields = new[]
                {
                    new FlowField { Key = "product-name", Label = "Product name", Type = FlowFieldType.Text, Required = true, ExtractionHint = "the name of the product or project", Keywords = new[] { "product", "project", "app", "called", "name" } },
                    new FlowField { Key = "problem", Label = "Problem statement", Type = FlowFieldType.LongText, Required = true, ExtractionHint = "the problem this product solves", Keywords = new[] { "problem", "pain", "struggle", "difficult", "issue", "because" } },
                    new FlowField { Key = "audience", Label = "Target audience", Type = FlowFieldType.LongText, ExtractionHint = "who the product is for", Keywords = new[] { "user", "customer", "audience", "for people", "team", "persona" } }
                }
            },
            new FlowSection
            {
                Key = "scope",
                Title = "Scope",
                Fields = new[]
                {
                    new FlowField { Key = "goals", Label = "Goals", Type = FlowFieldType.List, ExtractionHint = "the goals or objectives", Keywords = new[] { "goal", "objective", "want to", "aim", "so that", "achieve" } },
                    new FlowField { Key = "requirements", Label = "Key requirements", Type = FlowFieldType.List, ExtractionHint = "the functional requirements or features", Keywords = new[] { "must", "should", "need to", "feature", "requirement", "able to" } },
                    new FlowField { Key = "risks", Label = "Risks", Type = FlowFieldType.List, ExtractionHint = "risks or concerns", Keywords = new[] { "risk", "concern", "worried", "challenge", "danger", "blocker" } }
                }
            }
        }
    };

    /// <summary>
    /// Meeting minutes template: subject is its only required field and its only Text field.
    /// Attendees, decisions and actions are all List fields, so each can collect several separate
    /// entries rather than one block of text.
    /// </summary>
    public static FlowTemplate MeetingMinutes() => new()
    {
        Id = "meeting-minutes",
        Name = "Meeting Minutes",
        Industry = "General",
        Description = "A structured summary of a meeting recording: attendees, decisions, actions.",
        OutputFileName = "meeting-minutes.md",
        Sections = new[]
        {
            new FlowSection
            {
                // The key "header" differs from the displayed title "Meeting", which works because
                // Key identifies the section while Title is only what is shown. The subject
                // keywords include "meeting about" and "discuss", so topic statements in the
                // recording can fill it.
                Key = "header",
                Title = "Meeting",
                Fields = new[]
                {
                    new FlowField { Key = "subject", Label = "Subject", Type = FlowFieldType.Text, Required = true, ExtractionHint = "the meeting subject or topic", Keywords = new[] { "meeting about", "topic", "subject", "discuss", "agenda" } },
                    new FlowField { Key = "attendees", Label = "Attendees", Type = FlowFieldType.List, ExtractionHint = "who attended", Keywords = new[] { "attend", "present", "joined", "with us", "participant" } }
                }
            },
            new FlowSection
            {
                Key = "outcomes",
                Title = "Outcomes",
                Fields = new[]
                {
                    new FlowField { Key = "decisions", Label = "Decisions", Type = FlowFieldType.List, ExtractionHint = "decisions that were made", Keywords = new[] { "decided", "decision", "agreed", "conclusion", "we will" } },
                    new FlowField { Key = "actions", Label = "Action items", Type = FlowFieldType.List, ExtractionHint = "action items and owners", Keywords = new[] { "action", "todo", "will do", "responsible", "by next", "follow up", "assign" } }
                }
            }
        }
    };

    /// <summary>
    /// Legal template whose only required field, parties, is a List so that each contracting party
    /// becomes its own entry. Term and value are single Text fields, and termination is LongText so
    /// a multi-sentence condition can be held as one value.
    /// </summary>
    public static FlowTemplate LegalContractSummary() => new()
    {
        Id = "legal-contract-summary",
        Name = "Contract Summary",
        Industry = "Legal",
        Description = "A plain-language summary of a contract discussion: parties, term, obligations.",
        OutputFileName = "contract-summary.md",
        Sections = new[]
        {
            new FlowSection
            {
                // The section key "parties" repeats the key of its first field. This does not
                // clash, because section and field keys sit at different levels, and the six field
                // keys in this template are all distinct. The field key risks is also used in the
                // software template, which is allowed because FlowField keys are described as
                // stable only within one template.
                Key = "parties",
                Title = "Parties & Term",
                Fields = new[]
                {
                    new FlowField { Key = "parties", Label = "Parties", Type = FlowFieldType.List, Required = true, ExtractionHint = "the contracting parties", Keywords = new[] { "party", "parties", "between", "client", "vendor", "contractor", "company" } },
                    new FlowField { Key = "term", Label = "Term / duration", Type = FlowFieldType.Text, ExtractionHint = "the contract term or duration", Keywords = new[] { "term", "duration", "months", "years", "expire", "renew", "effective" } },
                    new FlowField { Key = "value", Label = "Contract value", Type = FlowFieldType.Text, ExtractionHint = "the monetary value or fees", Keywords = new[] { "value", "fee", "price", "payment", "cost", "amount", "euro", "dollar" } }
                }
            },
            new FlowSection
            {
                Key = "terms",
                Title = "Obligations & Risks",
                Fields = new[]
                {
                    new FlowField { Key = "obligations", Label = "Key obligations", Type = FlowFieldType.List, ExtractionHint = "the obligations of each party", Keywords = new[] { "obligation", "must", "responsible", "deliver", "provide", "shall" } },
                    new FlowField { Key = "termination", Label = "Termination", Type = FlowFieldType.LongText, ExtractionHint = "termination conditions", Keywords = new[] { "terminate", "cancel", "notice", "breach", "exit" } },
                    new FlowField { Key = "risks", Label = "Legal risks", Type = FlowFieldType.List, ExtractionHint = "legal risks or liabilities", Keywords = new[] { "risk", "liability", "penalty", "indemnif", "dispute", "concern" } }
                }
            }
        }
    };

    /// <summary>
    /// Sales offer template, and the only template here with a required field in each section:
    /// customer-name in the first section and products in the second. Price is Text, so a quote
    /// such as a monthly figure with a discount stays as one string rather than a number.
    /// </summary>
    public static FlowTemplate SalesOffer() => new()
    {
        Id = "sales-offer",
        Name = "Sales Offer",
        Industry = "Sales",
        Description = "A customer offer/quote assembled from a sales call recording.",
        OutputFileName = "offer.md",
        Sections = new[]
        {
            new FlowSection
            {
                // The customer-name keywords include the very broad cue "for" next to "customer"
                // and "client". Need is LongText, so a customer's description of what they want is
                // kept as one piece instead of being split into list items.
                Key = "customer",
                Title = "Customer",
                Fields = new[]
                {
                    new FlowField { Key = "customer-name", Label = "Customer", Type = FlowFieldType.Text, Required = true, ExtractionHint = "the customer or company name", Keywords = new[] { "customer", "client", "company", "for", "buyer" } },
                    new FlowField { Key = "need", Label = "Customer need", Type = FlowFieldType.LongText, ExtractionHint = "what the customer needs", Keywords = new[] { "need", "looking for", "want", "require", "interested in" } }
                }
            },
            new FlowSection
            {
                Key = "offer",
                Title = "Offer",
                Fields = new[]
                {
                    new FlowField { Key = "products", Label = "Products / services", Type = FlowFieldType.List, Required = true, ExtractionHint = "the products or services offered", Keywords = new[] { "offer", "product", "service", "package", "include", "propose" } },
                    new FlowField { Key = "price", Label = "Price", Type = FlowFieldType.Text, ExtractionHint = "the quoted price", Keywords = new[] { "price", "cost", "quote", "euro", "dollar", "per month", "discount" } },
                    new FlowField { Key = "next-steps", Label = "Next steps", Type = FlowFieldType.List, ExtractionHint = "agreed next steps", Keywords = new[] { "next step", "follow up", "will send", "schedule", "sign", "decide by" } }
                }
            }
        }
    };

    /// <summary>
    /// Intake template described as non-diagnostic. Its four fields collect the complaint, history,
    /// observations and follow-up, and none of them asks for a diagnosis. The template keeps two
    /// sections like the others, presentation and plan, with two fields in each.
    /// </summary>
    public static FlowTemplate MedicalIntake() => new()
    {
        Id = "medical-intake",
        Name = "Patient Intake Summary",
        Industry = "Medical",
        Description = "A structured intake summary from a patient conversation (non-diagnostic).",
        OutputFileName = "intake-summary.md",
        Sections = new[]
        {
            new FlowSection
            {
                // Complaint is the only required field and the only LongText field here, and its
                // keywords include "since" so that statements about onset can fill it. History,
                // observations and followup are List fields. The key followup has no hyphen,
                // unlike next-steps in the sales template, because keys in these templates follow
                // no single spelling scheme.
                Key = "presentation",
                Title = "Presentation",
                Fields = new[]
                {
                    new FlowField { Key = "complaint", Label = "Chief complaint", Type = FlowFieldType.LongText, Required = true, ExtractionHint = "the main complaint or reason for the visit", Keywords = new[] { "complaint", "pain", "feel", "symptom", "problem", "hurts", "since" } },
                    new FlowField { Key = "history", Label = "Relevant history", Type = FlowFieldType.List, ExtractionHint = "relevant medical history", Keywords = new[] { "history", "previously", "diagnosed", "medication", "allergy", "past" } }
                }
            },
            new FlowSection
            {
                Key = "plan",
                Title = "Plan",
                Fields = new[]
                {
                    new FlowField { Key = "observations", Label = "Observations", Type = FlowFieldType.List, ExtractionHint = "observations noted", Keywords = new[] { "observe", "noted", "measured", "temperature", "blood pressure", "appears" } },
                    new FlowField { Key = "followup", Label = "Follow-up", Type = FlowFieldType.List, ExtractionHint = "follow-up actions or referrals", Keywords = new[] { "follow up", "refer", "prescribe", "test", "return", "schedule" } }
                }
            }
        }
    };
}
