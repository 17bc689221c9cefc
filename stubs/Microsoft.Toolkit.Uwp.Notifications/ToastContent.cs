// Stand-in for the toast content classes of Microsoft.Toolkit.Uwp.Notifications, whose NuGet package
// cannot restore here (its dependency, Microsoft.Windows.SDK.Contracts, is not served). Only the members
// DSATray calls: a toast of texts and buttons, written as the Windows toast XML.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public interface IToastBindingGenericChild
    {
        XElement ToXml();
    }

    public class AdaptiveText : IToastBindingGenericChild
    {
        public string Text { get; set; }

        public XElement ToXml()
        {
            return new XElement("text", Text);
        }
    }

    public class ToastBindingGeneric
    {
        public IList<IToastBindingGenericChild> Children { get; } = new List<IToastBindingGenericChild>();
    }

    public class ToastVisual
    {
        public ToastBindingGeneric BindingGeneric { get; set; }
    }

    public class ToastButton
    {
        public ToastButton(string content, string arguments)
        {
            Content = content;
            Arguments = arguments;
        }

        public string Content { get; }

        public string Arguments { get; }
    }

    public class ToastActionsCustom
    {
        public IList<ToastButton> Buttons { get; } = new List<ToastButton>();
    }

    public class ToastContent
    {
        public ToastVisual Visual { get; set; }

        public ToastActionsCustom Actions { get; set; }

        /// <summary>
        /// The toast as the XML that the Windows toast API takes.
        /// </summary>
        public string GetContent()
        {
            var binding = new XElement("binding", new XAttribute("template", "ToastGeneric"));
            foreach (var child in Visual?.BindingGeneric?.Children ?? new List<IToastBindingGenericChild>())
            {
                binding.Add(child.ToXml());
            }

            var toast = new XElement("toast", new XElement("visual", binding));
            if (Actions != null)
            {
                var actions = new XElement("actions");
                foreach (var button in Actions.Buttons)
                {
                    actions.Add(new XElement("action", new XAttribute("content", button.Content), new XAttribute("arguments", button.Arguments)));
                }

                toast.Add(actions);
            }

            return toast.ToString(SaveOptions.DisableFormatting);
        }
    }
}
