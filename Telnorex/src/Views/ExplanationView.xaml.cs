/*
 * Builds a fixed, French-language explanation screen inside a grid named MainGrid. The constructor
 * first creates the XAML elements, then sets the grid's padding and row and column spacing from
 * App.IsCaldabex, and finally fills Label1 through Label8 with rich text, one private method per
 * label. Each of those methods assembles a FormattedString of spans: a bold heading followed by
 * body paragraphs, all sharing one font size and one gray color read from the application's
 * resource dictionary. The named XAML elements and those two resource keys are the only shared
 * state, and everything runs once during construction, so layout and text stay as built for the
 * life of the view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExplanationView : ContentView
	{
		/// <summary>
		/// Order matters here: the named elements exist only after InitializeComponent, the grid is
		/// sized next, and the labels are filled last. An exception from a missing resource key or
		/// a wrongly typed resource in any label method escapes this constructor, so the view is
		/// never created.
		/// </summary>
		public ExplanationView ()
		{
			// InitializeComponent loads the compiled XAML and assigns the fields MainGrid and
			// Label1 to Label8, so touching any of them before this call would hit a null
			// reference.
			InitializeComponent ();

            // When App.IsCaldabex is true, padding and spacing shrink, for example 15 and 25 instead
            // of 50 and 100. With two columns, the spacing comes out of the width the text can
            // use.
            MainGrid.Padding = App.IsCaldabex ? new Thickness(15) : new Thickness(50);
            MainGrid.RowSpacing = App.IsCaldabex ? 25 : 100;
            MainGrid.ColumnSpacing = App.IsCaldabex ? 25 : 100;

            // The texts are built only once, here. Each span stores the double and Color values
            // read at build time, not a dynamic resource reference, so a later change to those
            // application resources will not restyle spans that already exist.
            PopulateLabels();
		}

        /// <summary>
        /// The eight calls are independent. Each one builds its own FormattedString and writes one
        /// label, so their order has no effect. A section can be added or removed by adding or
        /// dropping one call together with its method. Each call replaces whatever text the XAML
        /// gave that label.
        /// </summary>
        private void PopulateLabels()
        {
            PopulateLabel1();
            PopulateLabel2();
            PopulateLabel3();
            PopulateLabel4();
            PopulateLabel5();
            PopulateLabel6();
            PopulateLabel7();
            PopulateLabel8();
        }

        /// <summary>
        /// Builds the introductory block. As in every label method, the first span is the bold
        /// heading and the rest are body paragraphs. Each span ends with two Environment.NewLine
        /// values, so a blank line separates it from the next one. Here the final span has no
        /// trailing line breaks, so Label1 ends right after its last sentence, while labels 2 to 8
        /// end with an empty line.
        /// </summary>
        private void PopulateLabel1()
        {
            // Spans are appended in display order, and the FormattedString renders them one after
            // another with no separator between them. That is why each text carries its own line
            // breaks.
            FormattedString formattedText1 = new FormattedString();
            // Both resource reads are unboxing casts. If a key is missing, the dictionary lookup
            // throws. If the stored value is not exactly a double or a Color, for example a font
            // size stored as an integer, the cast throws InvalidCastException. The heading uses
            // the same size and color as the body, so only the bold weight sets it apart.
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "La genèse de la Tour SOLSATRA Danube" + System.Environment.NewLine + System.Environment.NewLine });
            // Body spans state FontAttributes.None explicitly. Their initializers list the
            // properties in a different order from the heading span, which has no effect on the
            // result because each property is simply assigned.
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Un Habitat plus responsable, plus confortable, sans surcoût." + System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une réponse au dérèglement climatique en abaissant drastiquement l’empreinte environnementale de réalisation (coût) et de l’exploitation (économies d’énergie)." + System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Un bâtiment avec une dizaine d’années d’avance sur les bâtiments contemporains." + System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une réponse à la pression des coûts des énergies et maintenance des équipements conduisant inexorablement un nombre grandissant de nos concitoyens vers la précarité énergétique."+ System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une action de responsabilité sociétale et environnementale pour les acteurs et les usagers des logements." + System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une première mondiale pour sa performance énergétique ramenée au prix de construction/investissement."+ System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une réponse immédiate au défi économique et scientifique initié dans le cadre de la transition énergétique par son caractère de sobriété et d’innovation de conception accentuant l’ancrage dans le territoire."+ System.Environment.NewLine + System.Environment.NewLine });
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une réponse positive à la problématique grandissante de l’étalement urbain, tout en proposant une écriture architecturale, moderne, connectée, symbole d’un renouveau urbain avec un usage des sols à minima, en liaison avec les ressources de la mobilité collective."+ System.Environment.NewLine + System.Environment.NewLine });
            // The last paragraph of Label1 ends with a trailing space and no line breaks. A span
            // added after it would need line breaks added here to keep the blank line between
            // paragraphs.
            formattedText1.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "3 années de Recherche et Développement interdisciplinaire pour la conception et la réalisation d’une Tour de logements à énergie positive Tous usages et sans surcout. " });
            // The label is given the finished span sequence in one assignment, after all spans are
            // in place.
            Label1.FormattedText = formattedText1;
        }

        /// <summary>
        /// Fills Label2 with a heading and six body paragraphs, using the same heading and body
        /// styling as every other label method. The percentages in the text are display copy only
        /// and are not computed anywhere in this view.
        /// </summary>
        private void PopulateLabel2()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Bioclimatisme" + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Compacité du bâtiment, orientation solaire, surfaces vitrées, isolation, la conception bioclimatique de la Tour Solsatra Danube a fait l’objet de nombreuses études." + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "La compacité exprime l’efficacité du bâtiment en terme de surfaces déperditives par rapport à la surface habitable. Les surfaces déperditives sont les façades du bâtiment, ses planchers et sa toiture. Moins de surfaces déperditives implique moins de besoins de chauffage. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "La Tour Solsatra Danube a 30% de surfaces déperditives en moins par rapport à un bâtiment d’habitation courant." + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Les surfaces vitrées permettent à la chaleur et à la lumière de pénétrer dans le logement. Les apports solaires gratuits sont essentiels dans la diminution des consommations. L’objectif est de les maximiser. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "La Tour Solsatra Danube possède 70% de vitrages en plus par rapport à un bâtiment d’habitation courant et 2/3 des fenêtres sont situées au Sud. La Tour Solsatra Danube bénéficie ainsi du double d’apports solaires qu’un autre bâtiment. " + System.Environment.NewLine + System.Environment.NewLine });
            // When editing a paragraph, keep the two trailing Environment.NewLine values. Without
            // them the next paragraph would run straight on with no blank line between them.
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Enfin, l’isolation thermique d’une épaisseur de 20 cm positionnée à l’extérieur, permet de diminuer au maximum les consommations de chauffage tout en conservant les avantages de l’inertie du béton à l’intérieur du volume habitable. Le tout offre un confort exceptionnel. " + System.Environment.NewLine + System.Environment.NewLine });
            Label2.FormattedText = formattedText;
        }

        /// <summary>
        /// The shortest section: a heading and two body paragraphs for Label3. Every span repeats
        /// both resource lookups, so switching to a different font size or color key means editing
        /// every span in every method.
        /// </summary>
        private void PopulateLabel3()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Réseau de chaleur bois" + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Le chauffage et l’eau chaude sont produits par le réseau de chaleur urbain de l’Esplanade via une sous-station située en bas de la Tour Solsatra Danube. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Ce réseau est alimenté à environ 70% par des énergies renouvelables (biomasse et cogénération). La chaufferie centrale est située au Port-du-Rhin et la distribution de la chaleur se fait dans tout le quartier de l’Esplanade. " + System.Environment.NewLine + System.Environment.NewLine });
            Label3.FormattedText = formattedText;
        }

        /// <summary>
        /// Fills Label4 with a heading and two body paragraphs.
        /// </summary>
        private void PopulateLabel4()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Récupération d'énergie" + System.Environment.NewLine + System.Environment.NewLine });
            // The literal \r\n inside this text breaks the line within the paragraph and leaves no
            // blank line. The two Environment.NewLine values at its end each yield \n on Android
            // and iOS, and together they leave an empty line before the next span.
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Afin de diminuer les consommations de chauffage, la ventilation double-flux permet de récupérer la chaleur de l’air extrait pour réchauffer l’air neuf soufflé. \r\nDans les pièces humides, l’air est extrait et via un échangeur de chaleur l’air neuf provenant de l’extérieur est réchauffé avant d’être soufflé dans les pièces de vie (chambres, séjour). L’air extérieur est ainsi réchauffé jusqu’à 18°C en plein hiver. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Une récupération de chaleur sur l’eau chaude est installée dans la douche. L’eau chaude évacuée par la bonde passe à travers un échangeur de chaleur qui réchauffe l’eau froide arrivant au mitigeur. Ce système permet de diminuer de 20% les consommations d’eau chaude. " + System.Environment.NewLine + System.Environment.NewLine });
            Label4.FormattedText = formattedText;
        }

        /// <summary>
        /// Fills Label5, the longest section. Besides the top heading it has two bold sub-headings,
        /// so bold spans also appear in the middle of the sequence, not just at the start.
        /// </summary>
        private void PopulateLabel5()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Ventilation triple flux" + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Chaque appartement bénéficie d’une ventilation triple-flux permettant d’allier les avantages d’une ventilation simple flux et d’une ventilation double-flux." + System.Environment.NewLine + System.Environment.NewLine });
            // A sub-heading ends with the same two line breaks as any other span, so it sits on
            // its own line with a blank line before the body text it introduces.
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Mode été : " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Ventilation simple flux avec prise d’air au niveau du caniveau chauffant. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Économies d’électricité, 1 seul ventilateur. " + System.Environment.NewLine + System.Environment.NewLine });
            // The second bold sub-heading. The spans after it, up to the end, read as belonging to
            // this mode. Inserting a span in the wrong position would move its text under the
            // other sub-heading.
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Mode hiver : " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Ventilation double flux avec échangeur de chaleur individuel haut rendement (91%). " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Économies de chauffage. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Sur la Tour Solsatra Danube un double-flux est actif lorsque le chauffage est actif, donc pendant tout la période hivernale. Lorsque le chauffage est arrêté, le ventilateur de soufflage est coupé tandis que celui d’extraction continue de fonctionner. Dans le meme temps, des entrées d’air s’ouvrent en façade pour laisser pénétrer l’air extérieur et ainsi ventiler le logement. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Ce système permet de diminuer au maximum les consommations de chauffage en hiver et d’économiser la consommation électrique du ventilateur de soufflage en mi-saison et en été, lorsque le chauffage est inactif. " + System.Environment.NewLine + System.Environment.NewLine });
            Label5.FormattedText = formattedText;
        }

        /// <summary>
        /// Fills Label6 with a heading and two body paragraphs.
        /// </summary>
        private void PopulateLabel6()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Faux plancher Flexi-floor" + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Sur la Tour Solsatra Danube, tous les logements sont équipés d’un faux-plancher. C’est-à-dire qu’un espace a été créé entre le plancher béton séparant 2 logements et le plancher sur lequel sont posés le parquet et le carrelage. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Cet espace permet de faire passer les gaines de ventilation, mais aussi le chauffage et l’électricité. Il a aussi l’avantage de donner une durée de vie exceptionnelle au bâtiment en lui offrant la possibilité de changer son usage de logements à bureaux par exemple. " + System.Environment.NewLine + System.Environment.NewLine });
            Label6.FormattedText = formattedText;
        }

        /// <summary>
        /// Fills Label7 with a heading and three body paragraphs.
        /// </summary>
        private void PopulateLabel7()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Solaire photovoltaïque" + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "La Tour Solsatra Danube est un bâtiment à énergie positive. Cela signifie que la Tour produit plus d’énergie qu’elle n’en consomme sur l’année. " + System.Environment.NewLine + System.Environment.NewLine });
            // The figures in this paragraph, including the area written with a space as the
            // thousands separator, are literal copy and are not derived from any value in the app.
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "La production d’énergie sur la Tour Solsatra Danube est assurée par 1 273 m² de panneaux photovoltaïques (218,8 kWc). Cette technologie permet de produire de l’électricité à partir de la lumière du soleil. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Ces panneaux photovoltaïques sont situés en toiture, sur les façades Sud et Est ainsi que sur la toiture du socle du bâtiment. " + System.Environment.NewLine + System.Environment.NewLine });
            Label7.FormattedText = formattedText;
        }

        /// <summary>
        /// Fills Label8, the last section, with a heading and three body paragraphs. Like labels 2
        /// to 7, it ends with a blank line.
        /// </summary>
        private void PopulateLabel8()
        {
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], Text = "Domotique / suivi de consommations" + System.Environment.NewLine + System.Environment.NewLine });
            // Like Label4's text, this paragraph embeds a literal \r\n for a single line break
            // inside the paragraph. The trailing pair of Environment.NewLine values still
            // separates it from the next span with a blank line.
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Chaque logement bénéficie d’un contrôle de ses équipements via une tablette domotique installée dans le séjour. Deux applications sont installées sur cette tablette : Caldabex et Telnorex.\r\nCes 2 applications sont accessibles aussi sur votre tablette ou votre smartphone. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Caldabex vous permet de contrôler votre appartement : réglage des températures de chauffage, programmation des réduits de chauffage en inoccupation, allumage/extinction des luminaires, contrôle des volets, visiophone. " + System.Environment.NewLine + System.Environment.NewLine });
            formattedText.Spans.Add(new Span() { FontAttributes = FontAttributes.None, ForegroundColor = (Color)Application.Current.Resources["GrayTextColor"], FontSize = (double)Application.Current.Resources["AdaptiveLargeOrSmallFontSize"], Text = "Telnorex est votre coach virtuel pour vous aider à réaliser des économies d’énergie. Il vous informe de vos consommations, vous alerte en cas de surconsommation, et vous donne des conseils pour moins consommer. " + System.Environment.NewLine + System.Environment.NewLine });
            // This assignment is the last step of construction. The view holds no logic that runs
            // after it, so changed text shows only in a newly constructed view.
            Label8.FormattedText = formattedText;
        }
    }
}
