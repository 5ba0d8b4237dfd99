/*
 * Walks a node tree depth-first, setting IsWide on each item child and publishing one diagnostic
 * message per child, marked normal or forbidden by the allowed flag.
 */
namespace Bindings
{
    public static class ItemTreeHelper
    {
        /// <summary>
        /// Applies the wide or narrow state to every item below the given node.
        /// </summary>
        public static void SetEnabledRecursive(ItemNode node, bool isWide, bool allowed)
        {
            foreach (GroupNode child in
                ((GroupNode) node).Children)
            {
                if (child is ItemNode)
                {
                    ((ItemNode) child).IsWide = isWide;
                    // The message names the parent, so parent "Tools" with isWide true gives
                    // "Button-ToolsToWide" once for each of its item children.
                    PostMessage("Button-" + ((GroupNode) node).Name + "To" + (isWide ? "Wide" : "Narrow"), allowed);
                    // Recursing into each item child carries the same state and flag to every
                    // deeper level.
                    SetEnabledRecursive((ItemNode) child, isWide, allowed);
                }
            }
        }

        private static void PostMessage(string description, bool allowed)
        {
            // The description is identical either way; only the event type differs.
            if (allowed)
                MessageBus.Publish(new DiagnosticMessage(description, DiagnosticMessage.EventType.Normal));
            else
                MessageBus.Publish(new DiagnosticMessage(description, DiagnosticMessage.EventType.Forbidden));
        }
    }
}
