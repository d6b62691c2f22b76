// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: an open alert, action sheet or prompt, as the renderer would show it, waiting
// for the user's answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace CylaRen.Host.Platform
{
    public sealed class Dialog
    {
        private readonly AlertArguments alert;
        private readonly ActionSheetArguments sheet;
        private readonly PromptArguments prompt;

        public Dialog(AlertArguments alert)
        {
            this.alert = alert;
            Kind = "alert";
            Title = alert.Title;
            Message = alert.Message;
            Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
        }

        public Dialog(ActionSheetArguments sheet)
        {
            this.sheet = sheet;
            Kind = "sheet";
            Title = sheet.Title;
            var buttons = new List<string>();
            if (sheet.Destruction != null)
            {
                buttons.Add(sheet.Destruction);
            }

            buttons.AddRange(sheet.Buttons ?? Enumerable.Empty<string>());
            if (sheet.Cancel != null)
            {
                buttons.Add(sheet.Cancel);
            }

            Buttons = buttons;
        }

        public Dialog(PromptArguments prompt)
        {
            this.prompt = prompt;
            Kind = "prompt";
            Title = prompt.Title;
            Message = prompt.Message;
            Placeholder = prompt.Placeholder;
            Buttons = new[] { prompt.Accept, prompt.Cancel }.Where(b => b != null).ToList();
        }

        /// <summary>"alert", "sheet" or "prompt".</summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public string Placeholder { get; }

        /// <summary>The buttons, in the order they show.</summary>
        public IList<string> Buttons { get; }

        public bool IsAnswered { get; private set; }

        /// <summary>
        /// Presses the button whose text contains button (case-insensitive). A prompt's accept
        /// button takes typed text as "OK some words"; any other text answers the prompt with it.
        /// </summary>
        public void Answer(string button)
        {
            if (IsAnswered)
            {
                throw new InvalidOperationException("This " + Kind + " is already answered.");
            }

            string choice = Choice(button);
            if (alert != null)
            {
                IsAnswered = true;
                alert.SetResult(choice == alert.Accept);
            }
            else if (sheet != null)
            {
                IsAnswered = true;
                sheet.SetResult(choice);
            }
            else
            {
                IsAnswered = true;
                if (choice != null && choice == prompt.Cancel)
                {
                    prompt.SetResult(null);
                }
                else if (prompt.Accept != null && button.StartsWith(prompt.Accept + " ", StringComparison.OrdinalIgnoreCase))
                {
                    prompt.SetResult(button.Substring(prompt.Accept.Length + 1));
                }
                else
                {
                    prompt.SetResult(choice != null ? prompt.InitialValue ?? string.Empty : button);
                }
            }
        }

        /// <summary>
        /// The button whose text is button, else the first containing it (case-insensitive).
        /// Throws if none does, except on a prompt (whose answer may be typed text).
        /// </summary>
        public string Choice(string button)
        {
            string choice = Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                ?? Buttons.FirstOrDefault(b => Contains(b, button));
            if (choice == null && prompt == null)
            {
                throw new InvalidOperationException("No button '" + button + "' on the " + Kind + ": " + string.Join(", ", Buttons));
            }

            return choice;
        }

        /// <summary>The back button on it: Android cancels the dialog (alert false, sheet and prompt null).</summary>
        public void Dismiss()
        {
            if (IsAnswered)
            {
                throw new InvalidOperationException("This " + Kind + " is already answered.");
            }

            IsAnswered = true;
            if (alert != null)
            {
                alert.SetResult(false);
            }
            else if (sheet != null)
            {
                sheet.SetResult(null);
            }
            else
            {
                prompt.SetResult(null);
            }
        }

        /// <summary>The lines the screen shows for it.</summary>
        public IEnumerable<string> Lines()
        {
            yield return "-- " + Kind + (string.IsNullOrEmpty(Title) ? string.Empty : ": " + Title) + " --";
            if (!string.IsNullOrEmpty(Message))
            {
                yield return Message;
            }

            if (prompt != null)
            {
                yield return "(" + (Placeholder ?? string.Empty) + "): " + (prompt.InitialValue ?? "_");
            }

            yield return string.Join(" ", Buttons.Select(b => "[" + b + "]"));
        }

        internal static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
