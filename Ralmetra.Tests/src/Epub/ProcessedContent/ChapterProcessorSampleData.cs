/*
 * Fixed sample data describing how each of twelve chapter files is expected to split into chunks.
 * Chapters is a list of TestChapterData, and each entry pairs a file name from HtmlChapters with a
 * chapter word total and an ordered sequence of TestChunkData. Each chunk records the words
 * counted before it, its own word count, an IntRange, a PercentRange built from two decimals, and
 * a list of anchor strings. All values are literals, built once when the static class is first
 * touched. Both wrapper classes expose only getters, so callers can read the data in any order.
 */
using Ralmetra.Core.Utils.Client;
using System.Collections.Generic;

namespace Ralmetra.Tests.Epub.ProcessedContent;

/// <summary>
/// Being static, it holds one shared copy of the data for every reader. Outside code sees only
/// Chapters and the two nested data classes. HtmlChapters is private, so its file names reach
/// callers solely through ChapterName.
/// </summary>
internal static class ChapterProcessorSampleData
{
    /// <summary>
    /// Chunks within each chapter are chained. A chunk's first argument equals the sum of the word
    /// counts of the chunks before it, and the last chunk's first argument plus its own count
    /// equals the chapter's wordsCount. In the first chapter: 0+2919=2919, 2919+2901=5820,
    /// 5820+2866=8686 and 8686+274=8960. Each FpRange starts one past the previous end (448–23672,
    /// then 23673–46552). Each percent start repeats the previous percent end, running from 0m to
    /// 1m. Editing one chunk therefore means shifting the values of every later chunk in that
    /// chapter.
    /// </summary>
    internal static readonly IEnumerable<TestChapterData> Chapters =
        new List<TestChapterData>
        {
            new
            (
                HtmlChapters.Id911468File29BasniowaOpowiesc,
                wordsCount: 8960,
                new List<TestChunkData>
                {
                    new(0, 2919, new(448, 23672), 0m, new decimal(1287445083, -554580439, 175049188, false, 28), new List<string> {"sigil_toc_id_53"}),
                    new(2919, 2901, new(23673, 46552), new decimal(1287445083, -554580439, 175049188, false, 28), new decimal(1854545862, -1900020325, 351229281, false, 28), new List<string> ()),
                    new(5820, 2866, new(46553, 69351), new decimal(1854545862, -1900020325, 351229281, false, 28), new decimal(1283341204, 243424662, 525545725, false, 28), new List<string> ()),
                    new(8686, 274, new(69352, 71641), new decimal(1283341204, 243424662, 525545725, false, 28), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id975297File30CieszeSieZeMojaMamaUmarla,
                wordsCount: 1954,
                new List<TestChunkData>
                {
                    new(0, 1954, new(404, 18813), 0m,1m, new List<string> {"_idParaDest-27"}),
                }
            ),
            new
            (
                HtmlChapters.Id689428File4CzasHuraganow,
                wordsCount: 15358,
                new List<TestChunkData>
                {
                    new(0, 5886, new(443, 40866), 0m, new decimal(950300473, 17930053, 207490790, false, 28), new List<string> {"sigil_toc_id_14"}),
                    new(5886, 2965, new(40867, 64494), new decimal(950300473, 17930053, 207490790, false, 28), new decimal(251061363, -605724920, 311925860, false, 28), new List<string> ()),
                    new(8851, 5600, new(64495, 101908), new decimal(251061363, -605724920, 311925860, false, 28), new decimal(1768587448, 714522108, 50884195, false, 27), new List<string> ()),
                    new(14451, 907, new(101909, 111083), new decimal(1768587448, 714522108, 50884195, false, 27), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id689428File5CzasHuraganow,
                wordsCount: 16875,
                new List<TestChunkData>
                {
                    new(0, 4568, new(443, 31817), 0m, new decimal(-190066477, -1105775885, 145061850, false, 28), new List<string> {"sigil_toc_id_15"}),
                    new(4568, 3014, new(31818, 56062), new decimal(-190066477, -1105775885, 145061850, false, 28), new decimal(-1484133487, 51894558, 24168469, false, 27), new List<string> ()),
                    new(7582, 3388, new(56063, 80609), new decimal(-1484133487, 51894558, 24168469, false, 27), new decimal(-2064214188, 1754326238, 350340682, false, 28), new List<string> ()),
                    new(10970, 4073, new(80610, 109511), new decimal(-2064214188, 1754326238, 350340682, false, 28), new decimal(-1713124613, 1986959087, 481424056, false, 28), new List<string> ()),
                    new(15043, 1832, new(109512, 122872), new decimal(-1713124613, 1986959087, 481424056, false, 28), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id981332File26DomPoDrugiejStronieJeziora,
                wordsCount: 4276,
                new List<TestChunkData>
                {
                    new(0, 2900, new(440, 21748), 0m, new decimal(-1433898510, -1395962816, 364599461, false, 28), new List<string>()),
                    new(2900, 1376, new(21749, 32365), new decimal(-1433898510, -1395962816, 364599461, false, 28), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id86152File52DrogaKrolow,
                wordsCount: 8393,
                new List<TestChunkData>
                {
                    new(0, 2881, new(334, 26672), 0m, new decimal(-825528908, -943320081, 185094016, false, 28), new List<string> {"DrogaKrolow-52.html"}),
                    new(2881, 2880, new(26673, 51649), new decimal(-825528908, -943320081, 185094016, false, 28), new decimal(-1479302838, 1961915487, 370755559, false, 28), new List<string> ()),
                    new(5761, 2632, new(51650, 75719), new decimal(-1479302838, 1961915487, 370755559, false, 28), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id978044File3Kabalista,
                wordsCount: 18803,
                new List<TestChunkData>
                {
                    new
                    (0, 2843, new(337, 28610), 0m, new decimal(-231516745, 2073716182, 79640676, false, 28),
                    new List<string> {"toc_marker-4", "toc_marker-4-1", "toc_marker-4-2"}),
                    new(2843, 2800, new(28611, 58800), new decimal(-231516745, 2073716182, 79640676, false, 28), new decimal(2071992491, -94389293, 160272800, false, 28),
                    new List<string> {"toc_marker-4-3", "toc_marker-4-4"}),
                    new(5643, 2783, new(58801, 88509), new decimal(2071992491, -94389293, 160272800, false, 28), new decimal(2139961596, -1386332659, 24045339, false, 27),
                    new List<string> {"toc_marker-4-5"}),
                    new(8426, 2756, new(88510, 117101), new decimal(2139961596, -1386332659, 24045339, false, 27), new decimal(1191770891, -1808423656, 320213400, false, 28), new List<string> ()),
                    new(11182, 2746, new(117102, 143668), new decimal(1191770891, -1808423656, 320213400, false, 28), new decimal(-58605477, -937574408, 399439377, false, 28),
                    new List<string> {"toc_marker-4-6"}),
                    new(13928, 2708, new(143669, 171624), new decimal(-58605477, -937574408, 399439377, false, 28), new decimal(1684344383, 652486188, 478629262, false, 28),
                    new List<string> {"toc_marker-4-7"}),
                    new(16636, 2167, new(171625, 194099), new decimal(1684344383, 652486188, 478629262, false, 28), 1m,
                    new List<string> {"toc_marker-4-8"}),
                }
            ),
            new
            (
                HtmlChapters.Id960809File7MezyczyznaImieniemOve,
                wordsCount: 3693,
                new List<TestChunkData>
                {
                    new(0, 2942, new(274, 25096), 0m, new decimal(-1509894737, 493452686, 43079910, false, 27), new List<string> {"id11"}),
                    new(2942, 751, new (25097, 31347), new decimal(-1509894737, 493452686, 43079910, false, 27), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id923669File20SzkolaNiemieckichNarzeczonych,
                wordsCount: 4478,
                new List<TestChunkData>
                {
                    new(0, 2791, new(335, 25410), 0m, new decimal(-1639334917, -201621778, 33719712, false, 27), new List<string> ()),
                    new(2791, 1687, new(25411, 40611), new decimal(-1639334917, -201621778, 33719712, false, 27), 1m, new List<string> ()),
                }
            ),
            new
            (
                HtmlChapters.Id980552File33Wloch,
                wordsCount: 7861,
                new List<TestChunkData>
                {
                    new(0, 2945, new(357, 25785),0m, new decimal(-1140094793, -1244458874, 201824179, false, 28), new List<string> ()),
                    new(2945, 2901, new(25786, 50544), new decimal(-1140094793, -1244458874, 201824179, false, 28), new decimal(1408171878, -1881380530, 402333004, false, 28), new List<string>{"footnote-005-backlink"}),
                    new(5846, 2015, new(50545, 67970), new decimal(1408171878, -1881380530, 402333004, false, 28), 1m, new List<string>{}),
                }
            ),
            new
            (
                HtmlChapters.Id127542File6001Lod,
                wordsCount: 161926,
                new List<TestChunkData>
                {
                    new(0, 2918, new(335, 27251), 0m, new decimal(2097202285, -1787807377, 9401498, false, 28),  new List<string>{"section006-001-navpoint001"}),
                    new(2918, 2846, new(27252, 52010), new decimal(2097202285, -1787807377, 9401498, false, 28), new decimal(-1289102267, 993344656, 18568161, false, 28),  new List<string> {"section006-001-navpoint002"}),
                    new(5764, 3001, new(52011, 76776), new decimal(-1289102267, 993344656, 18568161, false, 28), new decimal(825499054, 768835314, 28193334, false, 28), new List<string> {"section006-001-navpoint003"}),
                    new(8765, 2891, new(76777, 104126), new decimal(825499054, 768835314, 28193334, false, 28), new decimal(2097268828, 1356144861, 37654538, false, 28), new List<string> {}),
                    new(11656, 2789, new(104127, 128316), new decimal(2097268828, 1356144861, 37654538, false, 28), new decimal(-1941277621, 1998912981, 46898800, false, 28), new List<string> {}),
                    new(14445, 2734, new(128317, 153277), new decimal(-1941277621, 1998912981, 46898800, false, 28), new decimal(941846465, 1533649619, 56038799, false, 28), new List<string> {"section006-001-navpoint004"}),
                    new(17179, 2775, new(153278, 177498), new decimal(941846465, 1533649619, 56038799, false, 28), new decimal(-796286002, -830824060, 65226367, false, 28), new List<string> {}),
                    new(19954, 2800, new(177499, 203079), new decimal(-796286002, -830824060, 65226367, false, 28), new decimal(112873552, 1546491415, 7455735, false, 27), new List<string> {}),
                    new(22754, 2744, new(203080, 227758), new decimal(112873552, 1546491415, 7455735, false, 27), new decimal(1062233281, 744068072, 83673789, false, 28), new List<string> {"section006-001-navpoint005"}),
                    new(25498, 2883, new(227759, 253050), new decimal(1062233281, 744068072, 83673789, false, 28), new decimal(-1073572726, 247612096, 93237662, false, 28), new List<string> {}),
                    new(28381, 2772, new(253051, 277086), new decimal(-1073572726, 247612096, 93237662, false, 28), new decimal(745939676, -970780785, 102414954, false, 28), new List<string> {}),
                    new(31153, 2748, new(277087, 301951), new decimal(745939676, -970780785, 102414954, false, 28), new decimal(-1643088219, 1166508499, 111609964, false, 28), new List<string> {"section006-001-navpoint006"}),
                    new(33901, 2871, new(301952, 327603), new decimal(-1643088219, 1166508499, 111609964, false, 28), new decimal(1579011519, -1896891395, 121171622, false, 28), new List<string> {}),
                    new(36772, 2740, new(327604, 351027), new decimal(1579011519, -1896891395, 121171622, false, 28), new decimal(232830101, 9731369, 130281060, false, 28), new List<string> {}),
                    new(39512, 2757, new(351028, 375324), new decimal(232830101, 9731369, 130281060, false, 28), new decimal(-572677650, -390381028, 139474917, false, 28), new List<string> {}),
                    new(42269, 2807, new(375325, 398943), new decimal(-572677650, -390381028, 139474917, false, 28), new decimal(1591532896, -1756089994, 148775696, false, 28), new List<string> {"section006-001-navpoint007"}),
                    new(45076, 2776, new(398944, 423642), new decimal(1591532896, -1756089994, 148775696, false, 28), new decimal(-103386072, 1852244706, 157972123, false, 28), new List<string> {}),
                    new(47852, 2747, new(423643, 448114), new decimal(-103386072, 1852244706, 157972123, false, 28), new decimal(-1776193364, 199620435, 167146670, false, 28), new List<string> {}),
                    new(50599, 2764, new(448115, 472119), new decimal(-1776193364, 199620435, 167146670, false, 28), new decimal(-108433136, -791336724, 176319267, false, 28), new List<string> {"section006-001-navpoint008"}),
                    new(53363, 2787, new(472120, 496798), new decimal(-108433136, -791336724, 176319267, false, 28), new decimal(1514093890, -535453391, 185588244, false, 28), new List<string> {"section006-001-navpoint009"}),
                    new(56150, 2836, new(496799, 523040), new decimal(1514093890, -535453391, 185588244, false, 28), new decimal(-1097060610, 1986675200, 195054675, false, 28), new List<string> {}),
                    new(58986, 2944, new(523041, 551549), new decimal(-1097060610, 1986675200, 195054675, false, 28), new decimal(1164916861, 1429089268, 204912558, false, 28), new List<string> {}),
                    new(61930, 2780, new(551550, 577342), new decimal(1164916861, 1429089268, 204912558, false, 28), new decimal(140648677, 834314185, 214202441, false, 28), new List<string> {"img003_140338352002256", "img004_140337416738384"}),
                    new(64710, 2728, new(577343, 602628), new decimal(140648677, 834314185, 214202441, false, 28), new decimal(767918749, -1190621308, 223337833, false, 28), new List<string> {"section006-001-navpoint010"}),
                    new(67438, 2792, new(602629, 627145), new decimal(767918749, -1190621308, 223337833, false, 28), new decimal(-1839532963, -1882925288, 232611328, false, 28), new List<string> {}),
                    new(70230, 2747, new(627146, 651771), new decimal(-1839532963, -1882925288, 232611328, false, 28), new decimal(1867003931, -1798624000, 241796859, false, 28), new List<string> {}),
                    new(72977, 2795, new(651772, 675721), new decimal(1867003931, -1798624000, 241796859, false, 28), new decimal(1104373062, 2114035264, 251017115, false, 28), new List<string> {}),
                    new(75772, 2745, new(675722, 699626), new decimal(1104373062, 2114035264, 251017115, false, 28), new decimal(798681801, 759669066, 260163758, false, 28), new List<string> {}),
                    new(78517, 2802, new(699627, 725547), new decimal(798681801, 759669066, 260163758, false, 28), new decimal(727466923, 1453014586, 269525748, false, 28), new List<string> {"section006-001-navpoint011"}),
                    new(81319, 2784, new(725548, 749924), new decimal(727466923, 1453014586, 269525748, false, 28), new decimal(-751047931, -2069277764, 278748927, false, 28), new List<string> {}),
                    new(84103, 2704, new(749925, 775647), new decimal(-751047931, -2069277764, 278748927, false, 28), new decimal(1700277778, -473046053, 287782802, false, 28), new List<string> {}),
                    new(86807, 2889, new(775648, 799947), new decimal(1700277778, -473046053, 287782802, false, 28), new decimal(-325979704, 2105331322, 297289893, false, 28), new List<string> {}),
                    new(89696, 2731, new(799948, 824674), new decimal(-325979704, 2105331322, 297289893, false, 28), new decimal(42009372, -1396716076, 306372135, false, 28), new List<string> {}),
                    new(92427, 2806, new(824675, 849012), new decimal(42009372, -1396716076, 306372135, false, 28), new decimal(1793840279, -2062313510, 315685227, false, 28), new List<string> {"section006-001-navpoint012"}),
                    new(95233, 3000, new(849013, 875364), new decimal(1793840279, -2062313510, 315685227, false, 28), new decimal(1255923897, -1293334419, 325629479, false, 28), new List<string> {}),
                    new(98233, 2779, new(875365, 899701), new decimal(1255923897, -1293334419, 325629479, false, 28), new decimal(543949237, 2125243508, 33482475, false, 27), new List<string> {}),
                    new(101012, 2735, new(899702, 924845), new decimal(543949237, 2125243508, 33482475, false, 27), new decimal(903485753, 109975668, 343993455, false, 28), new List<string> {}),
                    new(103747, 2825, new(924846, 949909), new decimal(903485753, 109975668, 343993455, false, 28), new decimal(1481146600, -773760201, 353453241, false, 28), new List<string> {}),
                    new(106572, 2762, new(949910, 974253), new decimal(1481146600, -773760201, 353453241, false, 28), new decimal(-1558103489, 595430892, 362620613, false, 28), new List<string> {"section006-001-navpoint013"}),
                    new(109334, 2809, new(974254, 999750), new decimal(-1558103489, 595430892, 362620613, false, 28), new decimal(-1737857041, -1100914078, 371986766, false, 28), new List<string> {}),
                    new(112143, 2667, new(999751, 1023885), new decimal(-1737857041, -1100914078, 371986766, false, 28), new decimal(-762859271, -1217737073, 381087788, false, 28), new List<string> {}),
                    new(114810, 2721, new(1023886, 1048035), new decimal(-762859271, -1217737073, 381087788, false, 28), new decimal(-462888834, 1736126054, 39038502, false, 27), new List<string> {}),
                    new(117531, 2677, new(1048036, 1072081), new decimal(-462888834, 1736126054, 39038502, false, 27), new decimal(-1400056259, 253954778, 399595890, false, 28), new List<string> {}),
                    new(120208, 2797, new(1072082, 1096497), new decimal(-1400056259, 253954778, 399595890, false, 28), new decimal(671668179, 11641072, 409194665, false, 28), new List<string> {}),
                    new(123005, 2712, new(1096498, 1119565), new decimal(671668179, 11641072, 409194665, false, 28), new decimal(-958598848, 1011751741, 418413149, false, 28), new List<string> {}),
                    new(125717, 2723, new(1119566, 1144472), new decimal(-958598848, 1011751741, 418413149, false, 28), new decimal(-2092078941, -997819974, 427742274, false, 28), new List<string> {"section006-001-navpoint014"}),
                    new(128440, 2683, new(1144473, 1168355), new decimal(-2092078941, -997819974, 427742274, false, 28), new decimal(-857463558, 2022505656, 436878907, false, 28), new List<string> {}),
                    new(131123, 2724, new(1168356, 1192734), new decimal(-857463558, 2022505656, 436878907, false, 28), new decimal(980457731, -1242413626, 446227255, false, 28), new List<string> {}),
                    new(133847, 3027, new(1192735, 1219819), new decimal(980457731, -1242413626, 446227255, false, 28), new decimal(1973422715, 369902121, 456652607, false, 28), new List<string> {"section006-001-navpoint015"}),
                    new(136874, 2674, new(1219820, 1243567), new decimal(1973422715, 369902121, 456652607, false, 28), new decimal(-1846699917, -452703791, 465818383, false, 28), new List<string> {}),
                    new(139548, 2710, new(1243568, 1267477), new decimal(-1846699917, -452703791, 465818383, false, 28), new decimal(-2067647265, 1838363174, 475070441, false, 28), new List<string> {}),
                    new(142258, 2653, new(1267478, 1290769), new decimal(-2067647265, 1838363174, 475070441, false, 28), new decimal(990687138, -1770115303, 484123096, false, 28), new List<string> {}),
                    new(144911, 2770, new(1290770, 1315009), new decimal(990687138, -1770115303, 484123096, false, 28), new decimal(-1077773992, -184436150, 493568709, false, 28), new List<string> {"section006-001-navpoint016"}),
                    new(147681, 2705, new(1315010, 1337040), new decimal(-1077773992, -184436150, 493568709, false, 28), new decimal(-1123174406, 623452419, 502715884, false, 28), new List<string> {}),
                    new(150386, 2738, new(1337041, 1360863), new decimal(-1123174406, 623452419, 502715884, false, 28), new decimal(-1887488360, 530895384, 512023838, false, 28), new List<string> {}),
                    new(153124, 2746, new(1360864, 1383947), new decimal(-1887488360, 530895384, 512023838, false, 28), new decimal(2055208003, -1921809903, 521337018, false, 28), new List<string> {}),
                    new(155870, 2651, new(1383948, 1407122), new decimal(2055208003, -1921809903, 521337018, false, 28), new decimal(-1892872041, 522244531, 530388522, false, 28), new List<string> {}),
                    new(158521, 2706, new(1407123, 1430601), new decimal(-1892872041, 522244531, 530388522, false, 28), new decimal(1442815628, -1020717864, 539682922, false, 28), new List<string> {}),
                    new(161227, 699, new(1430602, 1436883), new decimal(1442815628, -1020717864, 539682922, false, 28), 1m, new List<string> {}),
                }
            ),
            new
            (
                HtmlChapters.Id917198File0015VademecumTarota,
                wordsCount: 12858,
                new List<TestChunkData>
                {
                    new(0, 2899, new(398, 24559), 0m, new decimal(-897727789, -895924290, 119616120, false, 28), new List<string>{"nav-1", "nav-2", "nav-3", "nav-4"}),
                    new(2899, 2865, new(24560, 50468), new decimal(-897727789, -895924290, 119616120, false, 28), new decimal(497629282, 476808763, 241120816, false, 28), new List<string>{"nav-5", "nav-6", "nav-7", "nav-8", "nav-9"}),
                    new(5764, 2839, new(50469, 75351), new decimal(497629282, 476808763, 241120816, false, 28), new decimal(-598068502, -1245523444, 360468108, false, 28), new List<string>{"nav-10", "nav-11", "nav-12", "nav-13", "nav-14", "nav-15"}),
                    new(8603, 2909, new(75352, 100904), new decimal(-598068502, -1245523444, 360468108, false, 28), new decimal(455563105, 1899468348, 483371162, false, 28), new List<string>{"nav-16", "nav-17", "nav-18", "nav-19"}),
                    new(11512, 1346, new(100905, 113508), new decimal(455563105, 1899468348, 483371162, false, 28), 1m, new List<string>{"nav-20", "nav-21", "nav-22"}),
                }
            )
        };

    /// <summary>
    /// One expected chunk of a chapter. Every property is get-only and set once in the constructor.
    /// The Anchors sequence is still the same collection object the caller passed in.
    /// </summary>
    internal class TestChunkData
    {
        /// <summary>
        /// Arguments follow the order of the literals in Chapters: running word position, this
        /// chunk's word count, the range, the two percent bounds, then the anchors. The percent
        /// bounds in the data use decimal(lo, mid, hi, isNegative, scale). That constructor treats
        /// the three ints as raw 32-bit parts of a 96-bit integer, so negative arguments only set
        /// high bits. It then divides the integer by 10 to the power of scale, which is 27 or 28
        /// here. The values are therefore exact, and a chunk's end compares equal to the next
        /// chunk's start.
        /// </summary>
        public TestChunkData(int startFileOffsetIndex, int wordsCount, IntRange fpRange, decimal percentStart, decimal percentEnd, IEnumerable<string> anchors)
        {
            // Despite its name, in every chunk of Chapters this value is the number of words in
            // the earlier chunks of the same chapter, starting at 0. It is not a value inside
            // FpRange.
            StartFileOffsetIndex = startFileOffsetIndex;
            // Words in this chunk alone. The final chunk of a multi-chunk chapter takes whatever
            // remains, for example 274 words in the first chapter and 699 in the largest one.
            WordsCount = wordsCount;
            // Stored as given; the caller builds the IntRange from two ints. No chapter's first
            // range starts at zero in this data: it is 448 in the first chapter and 274 in the
            // eighth.
            FpRange = fpRange;
            // Target-typed new wraps each decimal in whatever parameter type the PercentRange
            // constructor takes, so the data can pass plain decimals such as 0m and 1m. Start and
            // end are not checked against each other here. Their order comes only from the
            // literals.
            PercentRange = new(new(percentStart), new(percentEnd));
            // Kept by reference, not copied. Every chunk in Chapters passes a list, possibly
            // empty, never null. Several strings may appear for one chunk, for example nav-1
            // through nav-4 in the first chunk of the last chapter.
            Anchors = anchors;
        }

        /// <summary>
        /// The running word total before this chunk. Add WordsCount to get the next chunk's value.
        /// </summary>
        public int StartFileOffsetIndex { get; }
        /// <summary>
        /// Summing this over a chapter's chunks gives TestChapterData.WordsCount for every chapter
        /// in the data.
        /// </summary>
        public int WordsCount { get; }
        /// <summary>
        /// The range exactly as the constructor received it; nothing here derives or adjusts it.
        /// </summary>
        public IntRange FpRange { get; }
        /// <summary>
        /// Built in the constructor from two decimals, so this class never stores the raw decimals
        /// themselves.
        /// </summary>
        public PercentRange PercentRange { get; }
        /// <summary>
        /// Same object the constructor received. An empty list marks a chunk with no anchors.
        /// </summary>
        public IEnumerable<string> Anchors { get; }
    }

    /// <summary>
    /// Expected outcome for one chapter file: its name, its total words and its chunk sequence.
    /// Like TestChunkData, it cannot be changed after construction.
    /// </summary>
    internal class TestChapterData
    {
        /// <summary>
        /// In Chapters, wordsCount is passed by name but in its own position. C# allows such a
        /// named argument before later positional ones, which is why the chunk list can follow it
        /// unnamed.
        /// </summary>
        public TestChapterData(string chapterName, int wordsCount, IEnumerable<TestChunkData> chunks)
        {
            // Holds one of the HtmlChapters constants, a file name ending in .xhtml or .html.
            ChapterName = chapterName;
            // Equals the sum of the chunks' word counts for each chapter in the data, e.g.
            // 2791+1687=4478 for the ninth.
            WordsCount = wordsCount;
            // Stored by reference. Order matters, because each chunk's start values continue from
            // the chunk before it.
            Chunks = chunks;
        }

        /// <summary>
        /// File name used to identify the chapter. Each name appears once in Chapters.
        /// </summary>
        public string ChapterName { get; }
        /// <summary>
        /// Total words in the chapter, from 1954 for the second chapter up to 161926 for the
        /// largest.
        /// </summary>
        public int WordsCount { get; }
        /// <summary>
        /// Enumerated in the order given. Every value supplied in Chapters is a List, so repeated
        /// enumeration yields the same order.
        /// </summary>
        public IEnumerable<TestChunkData> Chunks { get; }
    }

    /// <summary>
    /// Private, so these names are used only inside this class, as the chapter identifiers in
    /// Chapters. Each constant is referenced there exactly once.
    /// </summary>
    private static class HtmlChapters
    {
        /// <summary>
        /// Each constant name follows the pattern Id, number, File, number, then text. The string
        /// is the first number, an underscore, the second number and an extension.
        /// </summary>
        public const string Id911468File29BasniowaOpowiesc = "911468_29.xhtml";
        /// <summary>
        /// Its chapter is the only sample with a single chunk, so that chunk starts at word 0 and
        /// its percent range runs straight from 0m to 1m.
        /// </summary>
        public const string Id975297File30CieszeSieZeMojaMamaUmarla = "975297_30.xhtml";
        /// <summary>
        /// This file and the next share the first number 689428 and differ only in the second. They
        /// are separate chapters with separate expected chunks.
        /// </summary>
        public const string Id689428File4CzasHuraganow = "689428_4.xhtml";
        public const string Id689428File5CzasHuraganow = "689428_5.xhtml";
        public const string Id981332File26DomPoDrugiejStronieJeziora = "981332_26.xhtml";
        /// <summary>
        /// The only constant ending in .html rather than .xhtml. Its chapter's first chunk carries
        /// one anchor string, and its other two carry none.
        /// </summary>
        public const string Id86152File52DrogaKrolow = "86152_52.html";
        /// <summary>
        /// Its chapter has seven chunks, and all but the fourth carry anchors, three of them in the
        /// first.
        /// </summary>
        public const string Id978044File3Kabalista = "978044_3.xhtml";
        /// <summary>
        /// Its chapter has two chunks; only the first carries an anchor.
        /// </summary>
        public const string Id960809File7MezyczyznaImieniemOve = "960809_7.xhtml";
        /// <summary>
        /// Its chapter's two chunks both have empty anchor lists, so it checks chunking with no
        /// anchors at all.
        /// </summary>
        public const string Id923669File20SzkolaNiemieckichNarzeczonych = "923669_20.xhtml";
        /// <summary>
        /// Its chapter's first chunk has no anchors, but its second does, so anchors need not start
        /// in the first chunk.
        /// </summary>
        public const string Id980552File33Wloch = "980552_33.xhtml";
        /// <summary>
        /// Its chapter is by far the largest sample, 161926 words in 59 chunks. Its anchors are
        /// spread unevenly across those chunks.
        /// </summary>
        public const string Id127542File6001Lod = "127542_6001.xhtml";
        /// <summary>
        /// The leading zeros in 0015 survive because the value is a string, not a number.
        /// </summary>
        public const string Id917198File0015VademecumTarota = "917198_0015.xhtml";
    }
}
