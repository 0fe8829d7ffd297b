/*
 * Streams one column of a query's rows into identifier paths. Prepare runs the query named by
 * SourceName on the open connection and resolves ColumnName to an ordinal. HasNext advances the
 * reader one row per call, ReadCurrent adds the current row's value as a name part, and OnFinish
 * closes the reader.
 */
using System;
using System.Data;

internal sealed class DataReaderBinding : DataTableBinding
{
    private IDataReader _reader;
    private string _sourceName;

    internal IDataReader Reader
    {
        get
        {
            return _reader;
        }
    }

    internal string SourceName
    {
        get
        {
            return _sourceName;
        }

        set
        {
            _sourceName = value;
        }
    }

    public DataReaderBinding(MetadataCache cache) : base(cache)
    {
    }

    /// <summary>
    /// Checks whether SourceName can be executed. Any exception from ExecuteReader gives false, and
    /// a reader that did open is closed in finally, so nothing stays open after the check.
    /// </summary>
    internal bool TryOpenReader()
    {
        var result = true;
        IDataReader dataReader = null;
        try
        {
            dataReader = base.Source.ConnectionSource.ExecuteReader(SourceName, true);
        }
        catch
        {
            result = false;
        }
        finally
        {
            if (dataReader != null && !dataReader.IsClosed)
            {
                    dataReader.Close();
            }
        }

        return result;
    }

    /// <summary>
    /// Throws BuildException when the connection is not open. An empty SourceName leaves Reader
    /// null, and HasNext then gives false.
    /// </summary>
    internal override void Prepare()
    {
        if (base.Source.ConnectionSource.IsOpen)
        {
            if (!string.IsNullOrEmpty(SourceName))
            {
                _reader = base.Source.ConnectionSource.ExecuteReader(SourceName, false);
            }
            else
            {
                _reader = null;
            }
        }
        else
        {
            throw new BuildException(SqlHelpers.TextResources.GetText(StringTable.GetString(19575), SqlHelpers.NotConnectedArgument));
        }

        if (!string.IsNullOrEmpty(ColumnName))
        {
            ColumnIndex = Reader.GetOrdinal(ColumnName);
        }
        else
        {
            ColumnIndex = -1;
        }
    }

    protected override void ReadCurrent(IdentifierPath path)
    {
        if (ColumnIndex != -1)
        {
            path.AddNamedFirst(NormalizeText(Convert.ToString(Reader.GetValue(ColumnIndex))), base.Source.DatabaseSource.IsIdentCaseFolded());
        }
    }

    protected override bool HasNext()
    {
        // ReadCurrent needs a current row, so it is valid only after this has returned true.
        return Reader != null && Reader.Read();
    }

    protected override void OnFinish()
    {
        if (Reader != null)
            Reader.Close();
    }
}
