using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The play jobs through the example: steer and brake, the endless road, a ring pass, ramps, pillars,
/// centre line and edge. Key D shows the debug lines (Ball: OnGround, Pos, Speed; Road: CurSection,
/// NightCoef). The road comes from the fixed Random seed, so a ring or ramp sits at the same place in
/// every run.
/// </summary>
public class PlayJobTests
{
	const string mc_StartRun = "3 down 0 576 360\n3.1 up 0\n3.5 key D\n";

	static float Number(string screen, string pattern, int group = 1)
	{
		Match m = Regex.Match(screen, pattern);
		Assert.True(m.Success, pattern + " in " + screen);
		return float.Parse(m.Groups[group].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	const string mc_Pos = @"Pos:\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)";

	static float X(string screen)
	{
		return Number(screen, mc_Pos, 1);
	}

	static float Y(string screen)
	{
		return Number(screen, mc_Pos, 2);
	}

	static float Speed(string screen)
	{
		return Number(screen, @" Speed:([\d.E-]+)");
	}

	static float Section(string screen)
	{
		return Number(screen, @"CurSection:(\d+)");
	}

	[Fact]
	public void RollsSteersLeftAndRightBrakesAndTheCameraFollows()
	{
		ExampleRun run = new ExampleRun(mc_StartRun + "5 screen\n6 screen\n6.01 down 0 100 360\n6.3 up 0\n6.6 screen\n"
			+ "6.61 down 1 1050 360\n7.2 up 1\n7.5 screen\n7.51 down 0 100 360\n7.51 down 1 1050 360\n8.3 screen\n8.31 up 0\n8.31 up 1\n"
			+ "10 screen\n10.01 down 0 1037 612\n10.05 up 0\n12 screen\n12.1 end\n");
		// No touch: on the road, on the centre of its straight first part, HUD speed rising.
		string rolling = run.Screen(6);
		Assert.Contains("OnGround:True", rolling);
		Assert.InRange(X(rolling), -0.5f, 0.5f);
		Assert.True(Number(rolling, @"V2/Speed: (\d+)") > Number(run.Screen(5), @"V2/Speed: (\d+)") + 3, rolling);
		// The left half turns left (x falls), the right half right.
		string left = run.Screen(6.6);
		Assert.True(X(left) < X(rolling) - 1, left);
		string right = run.Screen(7.5);
		Assert.True(X(right) > X(left) + 1, right);
		// Both halves brake: the speed falls and the brake sound plays.
		string braked = run.Screen(8.3);
		Assert.True(Speed(braked) < Speed(right) - 8, braked);
		Assert.Contains("audio /AudioManager/Voice: m_BrakeSfx", braked);
		// The camera went down with the ball: the road moved sections ahead of it.
		Assert.True(Section(run.Screen(10)) > 200);
		// The brake was counted: after a restart no brake tip (a steer-only run shows InstructionTipGroup).
		Assert.DoesNotContain("InstructionTipGroup", run.Screen(12));
	}

	/// <summary>
	/// Taps recorded while keeping the ball on the road (a frame number, then the finger held from
	/// that frame on: L the left half, R the right half, N none). They take seven rings and reach the night.
	/// </summary>
	const string mc_LongRun =
		"371L 395N 400R 416N 420R 422N 430R 432N 437R 440N 507R 527N 531L 542N 545L 549N 555L 557N 569L 570R "
		+ "584N 587L 594N 596L 599N 603L 605N 612L 614N 634L 636N 669L 671N 688R 690N 694R 696N 701R 704N 723R "
		+ "725N 744R 746N 753L 773N 776R 791N 842L 844N 852L 854N 866L 868N 879L 881N 886R 891N 904L 906N 908L "
		+ "910N 921L 923N 935L 936R 942N 964L 966N 968L 970N 978R 980N 983R 987N 993R 996N 998R 1001N 1007R "
		+ "1011N 1013R 1025N 1044R 1046N 1053R 1056N 1059R 1061N 1067R 1071N 1077R 1080N 1082R 1085N 1091R "
		+ "1095N 1100R 1103N 1107R 1109N 1113R 1116N 1118R 1120N 1161R 1163N 1196L 1198N 1202L 1205N 1210L "
		+ "1214N 1218L 1220N 1223L 1227N 1232L 1235N 1240L 1244N 1247L 1251N 1256L 1259N 1263L 1266N 1269L "
		+ "1274N 1278L 1280N 1284L 1286N 1289L 1293N 1298L 1301N 1305L 1308N 1310L 1313N 1317L 1320N 1324L "
		+ "1326N 1329L 1331N 1338L 1340N 1349L 1352N 1358L 1360N 1367L 1370N 1377L 1379N 1385L 1388N 1390L "
		+ "1396N 1409L 1412N 1422L 1424N 1439R 1442N 1445R 1449N 1455R 1458N 1461R 1464N 1466R 1468N 1473R "
		+ "1476N 1479R 1481N 1486R 1490N 1496R 1499N 1506R 1508N 1511R 1541N 1542L 1586N 1594R 1595N 1611L "
		+ "1613N 1619L 1637N 1648R 1650N 1665L 1667N 1689L 1691N 1712L 1714N 1731L 1733N 1749L 1751R 1757N "
		+ "1761L 1763N 1767L 1769N 1774L 1776N 1778L 1780N 1788L 1790N 1802L 1804N 1814L 1816N 1832L 1834N "
		+ "1848R 1850N 1856R 1859N 1866R 1868N 1872R 1874N 1881R 1884N 1887R 1889N 1893R 1895N 1901R 1904N "
		+ "1907R 1910N 1920L 1922N 1936L 1938N 1942L 1950N 1955R 1958N 1962R 1964N 1979R 1982N 1988L 1994N "
		+ "1995R 2018N 2019L 2026N 2030L 2032N 2038L 2040N 2045L 2048N 2063L 2067N 2069R 2072N 2087R 2096N "
		+ "2099L 2102N 2103L 2118N 2123R 2136N 2153R 2156N 2165L 2174N 2175R 2177N 2182R 2184N 2187R 2189N "
		+ "2201R 2204N 2205L 2207N 2216R 2219N 2237L 2240N 2243R 2246N 2302R 2304N 2324R 2327N 2332R 2336N "
		+ "2339R 2342N 2345R 2349N 2354R 2357N 2362R 2366N 2370R 2372N 2378R 2390N 2403L 2414N 2418L 2420N "
		+ "2423L 2427N 2430L 2432N 2435L 2441N 2445L 2450N 2453L 2458N 2462L 2469N 2472L 2475N 2477L 2481N "
		+ "2483L 2488N 2490L 2492N 2494R 2498N 2500L 2508N 2510L 2517N 2520L 2522N 2526L 2528N 2531L 2535N "
		+ "2538L 2540N 2543L 2547N 2550L 2552N 2555L 2559N 2562L 2564N 2567L 2572N 2577L 2582R 2589N 2591L "
		+ "2597N 2601L 2604N 2606L 2610N 2612L 2615N 2619L 2622N 2624L 2628N 2630L 2633R 2638N 2639L 2649N "
		+ "2651L 2670N 2672L 2674N 2679L 2681N 2685L 2687N 2691L 2694N 2696L 2699N 2704L 2708N 2711L 2715N "
		+ "2718L 2720N 2723L 2728N 2732L 2735N 2739L 2742R 2747N 2753L 2758N 2762L 2768N 2771L 2775N 2778L "
		+ "2780N 2783L 2787N 2789L 2793N 2796L 2798N 2801L 2804N 2807L 2812N 2816L 2818N 2820L 2822N 2826L "
		+ "2828N 2831L 2836N 2842L 2846N 2850L 2852N 2856L 2858N 2862L 2864N 2868L 2870N 2876L 2879N 2884L "
		+ "2888N 2894L 2897N 2903L 2907N 2913L 2915N 2919L 2921N 2926L 2930N 2934L 2936N 2940L 2942N 2945R "
		+ "2955N 2958L 2963N 2966L 2972N 2973L 2987N 2990R 2998N 3000R 3002N 3005R 3010N 3014R 3017N 3022R "
		+ "3026N 3029R 3032N 3035R 3039N 3044R 3046N 3048R 3050N 3056R 3059N 3064R 3066N 3068R 3071N 3075R "
		+ "3078N 3082R 3086N 3089R 3104N 3118R 3120N 3122R 3124N 3129R 3131N 3136R 3140N 3146R 3149N 3154L "
		+ "3160N 3162L 3164N 3167L 3173N 3177L 3180N ";

	static string Taps(string steering)
	{
		StringBuilder sb = new StringBuilder();
		bool left = false, right = false;
		foreach (string step in steering.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			int frame = int.Parse(step.Substring(0, step.Length - 1));
			char c = step[step.Length - 1];
			string t = ((frame - 0.5f) / 60f).ToString("0.0000", CultureInfo.InvariantCulture);
			bool l = c == 'L', r = c == 'R';
			sb.Append(left && !l ? t + " up 0\n" : "");
			sb.Append(right && !r ? t + " up 1\n" : "");
			sb.Append(!left && l ? t + " down 0 200 360\n" : "");
			sb.Append(!right && r ? t + " down 1 900 360\n" : "");
			left = l;
			right = r;
		}
		return sb.ToString();
	}

	[Fact]
	public void TheRoadGoesOnWithRingsAndNightComes()
	{
		// The example takes the lines in time order.
		IEnumerable<string> lines = (mc_StartRun + Taps(mc_LongRun) + "20 screen\n40 screen\n53 screen\n53.1 end\n").Split('\n', StringSplitOptions.RemoveEmptyEntries)
			.OrderBy(line => float.Parse(line.Split(' ')[0], CultureInfo.InvariantCulture));
		ExampleRun run = new ExampleRun(string.Join("\n", lines) + "\n");
		string s20 = run.Screen(20), s40 = run.Screen(40), s53 = run.Screen(53);
		// Sections behind the camera are moved ahead, 7 spline points each.
		Assert.True(Section(s20) > 250, s20);
		Assert.True(Section(s40) > Section(s20) + 150, s40);
		Assert.True(Section(s53) > Section(s40) + 100, s53);
		// Rings keep being placed on the moved sections; each one passed is freed and counted.
		Assert.True(Number(s53, @"V2/RingCounter: (\d+)") >= 5, s53);
		// The night coefficient rises with the distance.
		Assert.Equal(0, Number(s40, @"NightCoef:([\d.E-]+)/"));
		Assert.True(Number(s53, @"NightCoef:([\d.E-]+)/") > 0.001f, s53);
	}

	[Fact]
	public void ARingGivesOnePointAndFiveSeconds()
	{
		// A short left turn takes the first ring, low on the straight part.
		ExampleRun run = new ExampleRun(mc_StartRun + "7.51 down 0 200 360\n7.8 up 0\n8 screen\n8.2 screen\n9 screen\n9.1 end\n");
		string before = run.Screen(8);
		Assert.DoesNotContain("RingCounter", before);
		Assert.Contains("audio /AudioManager/Voice: m_EnterRingSfx", run.Screen(8.2));
		string after = run.Screen(9);
		Assert.Contains("text /Root/HUD/V2/RingCounter: 01", after);
		// One second later the shown time is 5 s more, less that second.
		Assert.InRange(ExampleRun.BallTime(after) - ExampleRun.BallTime(before), 3.9f, 4.1f);
	}

	[Fact]
	public void RampsPillarsCentreLineAndEdge()
	{
		// No touch: the ball stays on the centre line and hits the first ramps.
		ExampleRun centre = new ExampleRun(mc_StartRun + "7 screen\n24 screen\n24.1 end\n");
		Assert.Matches(@"JumpCountText: .*Jump:</color><b> [1-9]", centre.Screen(24));
		// One right tap: off the centre line (slower), then rolling on the edge (braked).
		ExampleRun edge = new ExampleRun(mc_StartRun + "5.3 down 1 900 360\n5.4 up 1\n7 screen\n8.2 screen\n8.6 screen\n8.7 end\n");
		Assert.True(Speed(edge.Screen(7)) < Speed(centre.Screen(7)) - 5);
		string onEdge = edge.Screen(8.6);
		Assert.Contains("OnGround:True", onEdge);
		Assert.InRange(X(onEdge), 4.5f, 5.5f);
		Assert.True(Speed(onEdge) < Speed(edge.Screen(8.2)) - 8, onEdge);
		// Off the left edge just before the first ramps: the fall meets a pillar and the ball is put back
		// on the road, 6 above the ramp.
		ExampleRun pillar = new ExampleRun(mc_StartRun + "8.275 down 0 200 360\n8.325 up 0\n8.4917 down 0 200 360\n8.725 up 0\n"
			+ "8.775 down 1 900 360\n8.8417 up 1\n8.8917 down 1 900 360\n8.925 up 1\n9.025 down 1 900 360\n9.0583 up 1\n"
			+ "9.175 down 1 900 360\n9.225 up 1\n9.375 down 1 900 360\n9.425 up 1\n9.775 down 1 900 360\n9.825 up 1\n"
			+ "10.6917 down 1 900 360\n10.725 up 1\n11.1917 down 1 900 360\n11.225 up 1\n11.5 screen\n11.6 screen\n11.7 end\n");
		string falling = pillar.Screen(11.5);
		Assert.Contains("OnGround:False", falling);
		string back = pillar.Screen(11.6);
		Assert.True(Y(back) > Y(falling) + 20, back);
		Assert.InRange(Speed(back), 15, 25);
		Assert.Contains("audio /AudioManager/Voice: m_ImpactSfx", back);
	}
}
