using System.Windows.Controls;


namespace AlteRo.ERP.UI.Desktop.Extensions
{
    public static class TextBoxExtensions
    {
        /// <summary>
        /// Replaces the current selection with the text and puts the caret right after it, e.g.
        /// inserting "ab" at 3 leaves the caret at 5.
        /// </summary>
        public static void InsertText(this TextBox textBox, string textToInsert)
        {
            if (textBox == null) return;

            // Position actuelle du curseur
            int caretIndex = textBox.SelectionStart;

            // Insérer le texte
            string newText = textBox.Text.Substring(0, textBox.SelectionStart)
                             + textToInsert
                             + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);

            // Setting Text resets the selection, so the caret is restored afterwards from the
            // saved index.
            textBox.Text = newText;

            // Remettre le focus et le curseur après le texte inséré
            textBox.Focus();
            textBox.SelectionStart = caretIndex + textToInsert.Length;
            textBox.SelectionLength = 0;
        }


    }
}
