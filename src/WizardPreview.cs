namespace Gesher.Setup;

/// <summary>A wizard page and the state to show it in.</summary>
internal sealed record WizardPreview(string Page, string State);
