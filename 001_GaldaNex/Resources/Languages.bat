@echo off
rem Lingue del riconoscimento vocale (letto da VoiceRecognition.GetLanguages): una riga per lingua
rem installata, la riga di fine elenco, poi la lingua in uso nel riconoscimento vocale di Windows.
powershell -NoProfile -Command "Add-Type -AssemblyName System.Speech; [System.Speech.Recognition.SpeechRecognitionEngine]::InstalledRecognizers() | ForEach-Object { $_.Culture.DisplayName }"
if errorlevel 1 exit /b 1
echo End of installed languages
powershell -NoProfile -Command "Add-Type -AssemblyName System.Speech; $r = New-Object System.Speech.Recognition.SpeechRecognizer; Write-Output ('RecognizedLanguage : ' + $r.RecognizerInfo.Culture.Name); $r.Dispose()"
exit /b 0
