/*
 * Tests the rule engine. Equation evaluates arithmetic strings against a map of string-valued
 * variables, and Conversion applies a JSON-defined equation rule or range rule.
 * DimensionOverlayStep runs its conversions and then resolves its arrow, drill-hole, text and
 * korpus expressions. Test parallelization is off for the assembly, and one test sets the static
 * AppCulture.Current, which the step uses to format texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.Utilities;
using SimpleJSON;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    /// <summary>
    /// Values are strings, as the engine takes them; t is negative so that a * b - t checks
    /// subtracting a negative variable: 2 * 3 - (-4) = 10.
    /// </summary>
    private static readonly Dictionary<string, string> Values = new Dictionary<string, string> { { "a", "2" }, { "b", "3" }, { "t", "-4" } };

    [Theory]
    [InlineData("2 + 3 * 4", 14)]
    [InlineData("(2 + 3) * 4", 20)]
    [InlineData("10 - (3 + 1) / 2", 8)]
    [InlineData("2 * -(3 + 1)", -8)]
    [InlineData("-2.5 * 2 + 10", 5)]
    [InlineData("a * b - t", 10)]
    public void EquationKeepsPrecedenceGroupsSignsAndVariables(string equation, double expected)
    {
        // The check allows a difference in the 6th decimal place, so float rounding in results
        // such as -2.5 * 2 + 10 does not fail the test.
        Assert.Equal(expected, new Equation().Evaluate(equation, Values), 6);
    }

    [Fact]
    public void EquationThrowsOnUndefinedVariableAndGivesNaNForNonsense()
    {
        Assert.ThrowsAny<Exception>(() => new Equation().Evaluate("a + x", Values));
        // A malformed number or operator sequence gives NaN rather than an exception, unlike an
        // undefined variable.
        Assert.True(double.IsNaN(new Equation().Evaluate("1..2 + 3", Values)));
        Assert.True(double.IsNaN(new Equation().Evaluate("2 + * 3", Values)));
    }

    [Fact]
    public void ConversionByEquationAndByRange()
    {
        Assert.Equal(21.5, new Conversion(JSON.Parse("{\"name\":\"c\",\"type\":\"equation\",\"equation\":\"e + 17.5\"}")).Convert(new Dictionary<string, string> { { "e", "4" } }));

        // The second range gives min and max as strings, so bounds are accepted as JSON numbers or
        // strings.
        Conversion range = new Conversion(JSON.Parse("{\"name\":\"k\",\"type\":\"range\",\"input_variable\":\"t\",\"ranges\":["
            + "{\"min\":16,\"max\":18,\"equation\":\"t - 5\"},{\"min\":\"19\",\"max\":\"26\",\"equation\":\"13\"}]}"));
        Assert.Equal(12, range.Convert(new Dictionary<string, string> { { "t", "17" } }));
        Assert.Equal(13, range.Convert(new Dictionary<string, string> { { "t", "19" } }));
        // 30 lies in neither range, so the input value comes back unchanged.
        Assert.Equal(30, range.Convert(new Dictionary<string, string> { { "t", "30" } }));
    }

    [Fact]
    public void ConversionOfUnknownTypeThrows()
    {
        Assert.ThrowsAny<Exception>(() => new Conversion(JSON.Parse("{\"name\":\"c\",\"type\":\"table\"}")));
    }

    private static DimensionOverlayStep Step()
    {
        // Conversion d reads c, so each conversion sees the results of those listed before it;
        // with e = 1.5, c = 2.5 and d = 5.
        return new DimensionOverlayStep(JSON.Parse(@"{""description"":""Bohren"",""width"":500,
            ""conversions"":[{""name"":""c"",""type"":""equation"",""equation"":""e + 1""},{""name"":""d"",""type"":""equation"",""equation"":""c * 2""}],
            ""arrows"":[{""pointA"":""0,c,0"",""pointB"":""d,0,-c""}],
            ""drill_holes"":[{""position"":""c,d,1"",""rotation"":""90,0,0""}],
            ""text"":[{""text"":""{0:0.0} / {1} mm"",""values"":[""c"",""d""],""position"":""c/2,0,0""},{""text"":""Ø 35 {0}"",""position"":""1,2,3""}],
            ""left_corrections"":""0,0,0"",""right_corrections"":""0,0,0"",
            ""korpus"":{""front"":""-d,0,0"",""top"":""-d,0,-e"",""depth"":560},""korpus_top_thickness"":""e * 4""}"), new VuforiaManagerScript());
    }

    [Fact]
    public void ResolveStoresConversionsAndPlacesEveryPart()
    {
        DimensionOverlayStep step = Step();
        Dictionary<string, string> values = new Dictionary<string, string> { { "e", "1.5" } };
        // Conversion results are written back into the passed dictionary, as the next two asserts
        // check.
        step.resolveInputValues(values);

        Assert.Equal("2.5", values["c"]);
        Assert.Equal("5", values["d"]);
        Assert.Equal("(0, 2.5, 0)", step.arrows[0].pointA.ToString());
        Assert.Equal("(5, 0, -2.5)", step.arrows[0].pointB.ToString());
        Assert.Equal("(2.5, 5, 1)", step.drillHoles[0].position.ToString());
        // Each component is a full expression: c/2 = 2.5 / 2 = 1.25.
        Assert.Equal("(1.25, 0, 0)", step.text[0].position.ToString());
        Assert.Equal("(-5, 0, -1.5)", step.korpusTop.ToString());
        Assert.Equal("(-5, 0, 0)", step.korpusFront.ToString());
        Assert.Equal(6, step.korpusTopThickness);
    }

    [Fact]
    public void ResolveFormatsTextsWithValuesInTheAppCulture()
    {
        AppCulture.Current = new CultureInfo("de-DE");
        DimensionOverlayStep step = Step();
        step.resolveInputValues(new Dictionary<string, string> { { "e", "1.5" } });

        // {0:0.0} formats c = 2.5 with the German decimal comma.
        Assert.Equal("2,5 / 5 mm", step.text[0].text);
        // A text with no values list is left as it is, braces included.
        Assert.Equal("Ø 35 {0}", step.text[1].text);
    }
}
