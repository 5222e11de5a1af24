// Stand-in for the Guifreaks.NavigationBar control (not served): a NaviBar shows one button per band
// at its foot and, above them, the content of the active band; clicking a button, or setting
// ActiveBand, shows that band. Bands[i] = band puts the band at place i.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Guifreaks.NavigationBar
{
    public class NaviBand : Panel
    {
        internal readonly Button Button = new Button { Dock = DockStyle.Bottom, Height = 28, FlatStyle = FlatStyle.Flat };

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Button.Text = Text;
        }
    }

    public class NaviBandCollection : IEnumerable<NaviBand>
    {
        readonly NaviBar bar;
        readonly List<NaviBand> bands = new List<NaviBand>();

        internal NaviBandCollection(NaviBar bar)
        {
            this.bar = bar;
        }

        public int Count => bands.Count;

        public NaviBand this[int index]
        {
            get { return bands[index]; }
            set
            {
                bands.Remove(value);
                bands.Insert(Math.Min(index, bands.Count), value);
                bar.Arrange();
            }
        }

        public void Add(NaviBand band)
        {
            this[bands.Count] = band;
        }

        public IEnumerator<NaviBand> GetEnumerator() => bands.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NaviBar : Panel
    {
        NaviBand activeBand;

        public NaviBar()
        {
            Bands = new NaviBandCollection(this);
        }

        public NaviBandCollection Bands { get; }

        public NaviBand ActiveBand
        {
            get { return activeBand; }
            set
            {
                activeBand = value;
                Arrange();
            }
        }

        internal void Arrange()
        {
            SuspendLayout();
            Controls.Clear();
            if (activeBand != null)
            {
                activeBand.Dock = DockStyle.Fill;
                Controls.Add(activeBand);
            }
            foreach (NaviBand band in Bands)
            {
                if (band.Button.Tag == null)
                {
                    band.Button.Tag = band;
                    band.Button.Click += (sender, e) => ActiveBand = (NaviBand)((Button)sender).Tag;
                }
                band.Button.Font = new System.Drawing.Font(Font, band == activeBand ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                Controls.Add(band.Button);
            }
            ResumeLayout(true);
        }
    }
}
