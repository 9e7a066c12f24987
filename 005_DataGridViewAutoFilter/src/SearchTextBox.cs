using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataGridViewAutoFilter
{
    /// <summary>
    /// A search box that, while empty and without focus, shows InactiveText in InactiveFont and
    /// gray. That hint is not its Text: Text stays empty until the user types, so callers can
    /// filter on Text at every TextChanged.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        private bool m_inactive;
        private bool m_switching;
        private string m_inactiveText = "Search";
        private Font m_activeFont;
        private Font m_inactiveFont;

        public SearchTextBox()
        {
            ShowInactive();
        }

        public Font ActiveFont
        {
            get { return m_activeFont ?? Font; }
            set
            {
                m_activeFont = value;
                if (!m_inactive && value != null)
                    Font = value;
            }
        }

        public Font InactiveFont
        {
            get { return m_inactiveFont ?? Font; }
            set
            {
                m_inactiveFont = value;
                if (m_inactive && value != null)
                    Font = value;
            }
        }

        public string InactiveText
        {
            get { return m_inactiveText; }
            set
            {
                m_inactiveText = value;
                if (m_inactive)
                    SetShownText(value);
            }
        }

        public override string Text
        {
            get { return m_inactive ? String.Empty : base.Text; }
            set
            {
                string old = Text;
                if (String.IsNullOrEmpty(value) && !Focused)
                {
                    ShowInactive();
                }
                else
                {
                    ShowActive();
                    SetShownText(value);
                }
                if (old != Text)
                    base.OnTextChanged(EventArgs.Empty);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!m_switching)
                base.OnTextChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            if (m_inactive)
            {
                ShowActive();
                SetShownText(String.Empty);
            }
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (!m_inactive && String.IsNullOrEmpty(base.Text))
                ShowInactive();
            base.OnLostFocus(e);
        }

        private void ShowInactive()
        {
            m_inactive = true;
            if (m_inactiveFont != null)
                Font = m_inactiveFont;
            ForeColor = SystemColors.GrayText;
            SetShownText(m_inactiveText);
        }

        private void ShowActive()
        {
            if (!m_inactive)
                return;
            m_inactive = false;
            if (m_activeFont != null)
                Font = m_activeFont;
            ForeColor = SystemColors.WindowText;
        }

        // Changes what the box shows without raising TextChanged.
        private void SetShownText(string text)
        {
            m_switching = true;
            try
            {
                base.Text = text;
            }
            finally
            {
                m_switching = false;
            }
        }
    }
}
