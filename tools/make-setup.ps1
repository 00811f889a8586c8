# Makes a setup file: Gesher.Setup published as one win-x64 file, followed by the zip of the app
# folder and its version, in the layout that src/Payload.cs reads.
param(
    [Parameter(Mandatory)][string]$App,
    [string]$Out = 'Gesher-Setup.exe'
)
$ErrorActionPreference = 'Stop'
$App = (Resolve-Path $App).Path
$Out = [IO.Path]::GetFullPath($Out, (Get-Location).Path)
$exe = Join-Path $App 'Gesher.exe'
if (-not (Test-Path $exe -PathType Leaf)) { throw "$App holds no Gesher.exe" }

$work = Join-Path ([IO.Path]::GetTempPath()) ([IO.Path]::GetRandomFileName())
try {
    dotnet publish (Join-Path $PSScriptRoot '../src/Gesher.Setup.csproj') -c Release -r win-x64 --self-contained false -p:PublishSingleFile=true -o $work | Out-Host
    if ($LASTEXITCODE) { throw 'dotnet publish failed' }
    $zip = Join-Path $work 'app.zip'
    [IO.Compression.ZipFile]::CreateFromDirectory($App, $zip)

    # All four parts of the file version, as Installer.InstalledVersion reads them.
    $v = [Diagnostics.FileVersionInfo]::GetVersionInfo($exe)
    $version = [Text.Encoding]::UTF8.GetBytes("$($v.FileMajorPart).$($v.FileMinorPart).$($v.FileBuildPart).$($v.FilePrivatePart)")

    Copy-Item (Join-Path $work 'Gesher.Setup.exe') $Out -Force
    $w = [IO.BinaryWriter]::new([IO.File]::Open($Out, [IO.FileMode]::Append))
    try {
        $w.Write([IO.File]::ReadAllBytes($zip))
        $w.Write($version)
        $w.Write([long](Get-Item $zip).Length)
        $w.Write([int]$version.Length)
        $w.Write([Text.Encoding]::ASCII.GetBytes('GESHERPL'))
    }
    finally { $w.Dispose() }
}
finally { Remove-Item $work -Recurse -Force -ErrorAction SilentlyContinue }
$Out
