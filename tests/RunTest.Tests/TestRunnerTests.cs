/*
 * Tests TestRunner end to end against in-memory databases whose scripts select literal values. The
 * tests cover the RunTest entry point called through reflection, the callback order for a test and
 * its dependent, and a theory of comparison cases: tolerance, row counts, variables and query
 * errors. Each case also checks whether the dependent ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using ABA_ParallelDependentTest;
using Xunit;

public class TestRunnerTests
{
    /// <summary>
    /// The script is used as TestName, so progress output reads as "script-&gt;message". The
    /// tolerance "0,0.01" makes column 1 exact and lets column 2 differ by up to 0.01.
    /// </summary>
    static ABA_Test Prueba(string origen, string destino) => new ABA_Test
    {
        TestName = origen, Source = "initial catalog=:memory:", Destination = "initial catalog=:memory:",
        SourceScript = origen, DestinationScript = destino, ToleranceMatrix = "0,0.01"
    };

    [Fact]
    public void RunTestEjecutaLaSuiteDelFichero()
    {
        var principal = Prueba("select 1, 10.5", "select 1, 10.5");
        principal.DependentTests.Add(Prueba("select 2, 10.5", "select 2, 10.52"));
        var path = Path.GetTempFileName();
        using (var fichero = File.Create(path))
            new XmlSerializer(typeof(List<ABA_Test>)).Serialize(fichero, new List<ABA_Test> { principal });
        var salida = new StringWriter();
        // This redirects the process-wide console so that RunTest's printed progress can be
        // asserted. It is not restored afterwards.
        Console.SetOut(salida);
        var main = Assembly.Load("RunTest").EntryPoint;
        // The call with no arguments is expected to print the usage line first. The second call
        // runs the suite file written above.
        main.Invoke(null, new object[] { new string[0] });
        main.Invoke(null, new object[] { new[] { path } });
        var texto = salida.ToString();
        Assert.StartsWith("Usage Mode: RunTest <<path>>", texto);
        Assert.Contains("select 1, 10.5->Correcto", texto);
        // The dependent runs because its parent matched, and 10.52 minus 10.5 is 0.02, which is
        // more than the column-2 tolerance of 0.01.
        Assert.Contains("select 2, 10.5->diferencia en fila 1 columna 2: 10.5 en origen, 10.52 en destino", texto);
        Assert.Contains("select 2, 10.5->Diferencias", texto);
    }

    [Fact]
    public void InitTestsEjecutaElTestYSusDependientes()
    {
        var test = Prueba("select 1 union all select 2", "select 1 union all select 2");
        test.DependentTests.Add(Prueba("select 3", "select 3"));
        var ejecutados = new List<object>();
        // List.Add fits WaitCallback, so the list records tests in the order the callback sees
        // them, parent first.
        new TestRunner().InitTests(test, ejecutados.Add);
        Assert.Equal(new[] { test, test.DependentTests[0] }, ejecutados);
        Assert.Equal(ErrorStatusTypes.Correcto, test.CurrentErrorStatus);
        Assert.Equal(2, test.SourceRows);
        Assert.Equal(2, test.DestinationRows);
    }

    /// <summary>
    /// The cases cover these rules. Column 3 has no tolerance, so 1.001 and 1.002 differ. An extra
    /// row is one difference and passes with a limit of 1. With x set to 5 and 6, "5 + 1" matches
    /// "6". A missing table gives Error.
    /// </summary>
    [Theory]
    [InlineData("select 1, 10.5", "select 1, 10.51", 0, ErrorStatusTypes.Correcto)]
    [InlineData("select 1, 10.5", "select 1, 10.52", 0, ErrorStatusTypes.Diferencias)]
    [InlineData("select 1, 1, 1.001", "select 1, 1, 1.002", 0, ErrorStatusTypes.Diferencias)]
    [InlineData("select 'a'", "select 'b'", 0, ErrorStatusTypes.Diferencias)]
    [InlineData("select 1 union all select 2", "select 1", 0, ErrorStatusTypes.Diferencias)]
    [InlineData("select 1 union all select 2", "select 1", 1, ErrorStatusTypes.Correcto)]
    [InlineData("select $x$ + 1", "select $x$", 0, ErrorStatusTypes.Correcto)]
    [InlineData("select * from nada", "select 1", 0, ErrorStatusTypes.Error)]
    public void ComparaYDetieneLosDependientes(string origen, string destino, int maxDifferences, ErrorStatusTypes esperado)
    {
        var test = Prueba(origen, destino);
        test.MaxDifferences = maxDifferences;
        test.SourceVariables.Add(new ABA_Test_Variables { Name = "x", Value = "5" });
        test.DestinationVariables.Add(new ABA_Test_Variables { Name = "x", Value = "6" });
        var dependiente = Prueba("select 1", "select 1");
        test.DependentTests.Add(dependiente);
        new TestRunner().InitTests(test, t => { });
        Assert.Equal(esperado, test.CurrentErrorStatus);
        // A dependent runs only after its parent is Correcto. Otherwise it never runs and stays
        // Pendiente.
        Assert.Equal(esperado == ErrorStatusTypes.Correcto ? ErrorStatusTypes.Correcto : ErrorStatusTypes.Pendiente, dependiente.CurrentErrorStatus);
    }
}
