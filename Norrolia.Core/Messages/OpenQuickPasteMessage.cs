namespace Norrolia.Core.Messages;

/// <summary>
/// Message : demande l'ouverture de la fenêtre Quick Paste Window.
/// </summary>
public class OpenQuickPasteMessage { }
