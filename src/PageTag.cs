/*
 * Builds a scrolling credits page: a logo, a title, then centred text blocks, with one of two
 * hard-coded content sets chosen by a flag. The constructor fills a vertical stack through two
 * helpers and wraps it in a scroll view. One helper turns a list into a bold heading followed by
 * plain lines. The other turns alternating label/value entries into rows with a bold label and a
 * plain value. The layout slots come from the inherited page base: its title is hidden, and the
 * scroll view goes into its main container before the page content is set.
 */
namespace Lornezo;

using Lornezo.Engines;

public class PageTag : Pages.PageLayoutMain
{
    /// <summary>
    /// Returns one block: str[0] becomes a bold 17-point heading, and each later entry becomes a
    /// 16-point line beneath it, all centred in the program font. The list needs at least one
    /// entry, since str[0] is read unconditionally; a one-entry list gives a heading alone. The
    /// block's top and bottom margins of 10 space it from its neighbours.
    /// </summary>
    private VerticalStackLayout GetText(List<string> str)
    {
        VerticalStackLayout stack = new VerticalStackLayout
        {
            Margin = new Thickness(0, 10, 0, 10)
        };
        // Font auto scaling is switched off, so these fixed sizes are not enlarged by the device
        // text-size setting.
        Label lbl = new Label
        {
            Text = str[0],
            FontAttributes = FontAttributes.Bold,
            FontSize = 17,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            FontFamily = Utils.ProgramFontName,
            FontAutoScalingEnabled = false
        };
        stack.Children.Add(lbl);

        // Starts at 1 because index 0 was already used as the heading. Reusing lbl works because
        // each new Label is added to the stack before the variable is overwritten.
        for (int i = 1; i < str.Count; i++)
        {
            lbl = new Label
            {
                Text = str[i],
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Utils.ProgramFontName,
                FontAutoScalingEnabled = false
            };
            stack.Children.Add(lbl);
        }

        return stack;
    }
    /// <summary>
    /// Reads a flat list as label/value pairs: each pair becomes one centred row, with the label
    /// bold and the value plain, both 16-point. The count must be even, because the second item of
    /// every pair is read as str[i+1]. For example, the 14 entries passed from the constructor give
    /// 7 rows.
    /// </summary>
    private VerticalStackLayout GetTextBoldHorizantal(List<String> str)
    {
        VerticalStackLayout stack = new VerticalStackLayout
        {
            Margin = new Thickness(0, 10, 0, 10)
        };

        // Steps by two so that i always points at a label and i+1 at its value.
        for (int i = 0; i < str.Count; i = i + 2)
        {
            // Each pair gets its own horizontal row, centred within the vertical block.
            HorizontalStackLayout hstack = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center
            };

            hstack.Children.Add(new Label
            {
                Text = str[i],
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                FontFamily = Engines.Utils.ProgramFontName
            });

            hstack.Children.Add(new Label
            {
                Text = str[i+1],
                FontSize = 16,
                FontFamily = Engines.Utils.ProgramFontName
            });

            stack.Children.Add(hstack);
        }

        return stack;
    }


    /// <summary>
    /// Side picks the content set. True builds the longer list with founder, printing and
    /// distribution entries. False uses the site address as the title and a shorter list with
    /// hosting and electronic-address entries. Both sets start with the logo and end by wiring the
    /// stack into the inherited layout.
    /// </summary>
    public PageTag(string Title,bool Side)
	{
        // Fills and expands vertically, so the long list scrolls within the page instead of being
        // cut off.
        ScrollView scroll = new ScrollView
        {
           VerticalOptions = LayoutOptions.FillAndExpand,           
        };

        // Spacing of 1 keeps consecutive blocks close; the gaps between entries come mainly from
        // the 10-unit margins each helper block sets.
        VerticalStackLayout stack = new VerticalStackLayout
        {
            Margin = new Thickness(0, 20, 0, 10),
            Spacing = 1,            
        };

        #region LOGO       
        // Drawn at a fixed 64 by 64 with Aspect.Fill, so an image with another aspect ratio is
        // stretched to that square.
        stack.Children.Add(new Image
        {
            Margin = new Thickness(0, 10, 0, 10),
            Aspect = Aspect.Fill,
            HeightRequest = 64,
            WidthRequest = 64,
            Source = "d_logo.png",
            HorizontalOptions = LayoutOptions.Center
        });

        #endregion


        if (Side)
        {

            #region TITLE
            // The 40-unit bottom margin separates the title from the first credit block.
            stack.Children.Add(new Label
            {
                Margin = new Thickness(0, 10, 0, 40),
                Text = "MAVİ GAZETE",
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Utils.ColorFontBlack,
                FontFamily = Utils.ProgramFontName,
                FontAttributes = FontAttributes.Bold,
            });
            #endregion           

            stack.Children.Add(GetText(new List<string>{
            "Kurucusu",
            "Ahmet YILMAZ"
            }));

            stack.Children.Add(GetText(new List<string>{
            "Mavi Yayıncılık Anonim Şirketi adına İmtiyaz Sahibi",
            "Mehmet KAYA"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Başdanışman",
            "Av. Ayşe DEMİR"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Başyazar",
            "Hasan ÇELİK"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Genel Yayın Koordinatörü",
            "Zeynep ŞAHİN"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Genel Haber Koordinatörü",
            "Mustafa YILDIZ"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Yazı İşleri Müdürleri",
                "Ali ÖZTÜRK, Emre AYDEMİR (Sorumlu)"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Haber Koordinatörü",
                "Burak ARSLANTEPE, Okan DOĞAN"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Görsel Yönetmen",
                "Deniz KILIÇ"
            }));

            // These role/name entries are shown as single rows with a bold label rather than as
            // heading blocks. The list alternates label and value, so its length must stay even.
            stack.Children.Add(GetTextBoldHorizantal(new List<string> {
                "İstihbarat:",
                "Selin ÇETİN",
                "Yurt Haberleri:",
                "Elif KARA",
                "Sürdürülebilirlik:",
                "Merve KOÇ",
                "Girişim:",
                "Gizem KURT",
                "Otomotiv:",
                "Serkan ÖZDEMİR",
                "Kültür-Sanat / Haftasonu:",
                "Cem ŞİMŞEK",
                "Araştırma Servisi Şefi:",
                "Onur POLAT"
            }));

            // One heading followed by several lines; GetText puts each entry after the heading on
            // its own line.
            stack.Children.Add(GetText(new List<string> {
                "Bölge Temsilcileri",
                "Tarık ERDEM (Ankara)",
                "Kemal AKIN (Adana)",
                "Esra TAŞ (Gaziantep)",
                "Derya AKSU (İzmir)",
                "Sibel ERTÜRK (Konya)",
                "Nalan BULUT (Mersin)"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Kurumsal İletişim Müdürü",
                "Levent ÜNAL"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Reklam Planlama Müdürü",
                "Tuncay GÜLER"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Baskı, Satış ve Dağıtım Müdürü",
                "Erkan TEKİN"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Abone Müdürü",
                "Caner SARI"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Reklam Rezervasyon",
                "0500 000 00 00"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Online Satış Sitesi",
                "https://subscribe.news.example"
            }));

            // Multi-line contact block: the heading comes first, then each address, phone, web and
            // mail line as a separate label.
            stack.Children.Add(GetText(new List<string> {
                "Yayına Hazırlık - Merkez",
                "Örnek Plaza Çiçek Cd. No:1 Kat 1",
                "Merkez / İstanbul",
                "Tel: 0 (212) 000 00 00",
                "Web: www.news.example",
                "E-posta: info@news.example"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Baskı",
                "Örnek Matbaacılık A.Ş. Sanayi Mahallesi Matbaa Caddesi",
                "Matbaa Plaza No: 1 Merkez/İstanbul"
            }));

            stack.Children.Add(GetText(new List<string> {
                "Dağıtım",
                "Örnek Lojistik A.Ş"
            }));
        }
        else
        {

            #region TITLE
            // Same title style as the other branch, but the text is the site address.
            stack.Children.Add(new Label
            {
                Margin = new Thickness(0, 10, 0, 40),
                Text = "www.news.example",
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Utils.ColorFontBlack,
                FontFamily = Utils.ProgramFontName,
                FontAttributes = FontAttributes.Bold,
            });
            #endregion;

            // This set has no founder entry, so the list starts with the licence-holder block.
            stack.Children.Add(GetText(new List<string>
            {
                "Mavi Yayıncılık Anonim Şirketi adına İmtiyaz Sahibi",
                "Mehmet KAYA"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Başdanışman",
            "Av. Ayşe DEMİR"
            }));

            stack.Children.Add(GetText(new List<string>
            {
                "Başyazar",
                "Hasan ÇELİK"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Yayın Koordinatörü",
            "Barış YÜCE"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Sorumlu Yazı İşleri Müdürü",
            "Tamer ERDOĞAN"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Editörler",
            "Aslı GÜNDÜZ, Berk ACAR, Ceren OKTAY, Doruk ALTUN, Ebru KORKMAZ (Gece)"
            }));

            stack.Children.Add(GetText(new List<string> {
            "Yer Sağlayıcı",
            "Örnek Hosting"
            }));

            stack.Children.Add(GetText(new List<string>{
            "UETS adresi",
            "00000-00000-00000"
            }));

            stack.Children.Add(GetText(new List<string>{
            "KEP adresi",
            "kep@news.example"
            }));

            stack.Children.Add(GetText(new List<string>{
            "Yayına Hazırlık - Merkez",
            "Örnek Plaza Çiçek Cd. No:1 Kat 1",
            "Merkez / İstanbul",
            "Tel: 0 (500) 000 00 01",
            "Web: www.news.example",
            "E-posta: info@news.example"
            }));
        }

        // The stack becomes the scroll view's single content before the scroll view is placed into
        // the page.
        scroll.Content = stack;

        #region LAYOUT
        // PageTitle, PageMain and Full are inherited. The base title is hidden, the scroll view
        // goes into the main container, and Full becomes the page content.
        PageTitle.IsVisible = false;       
        PageMain.Children.Add(scroll);
        Content = Full;
        #endregion
    }
}
