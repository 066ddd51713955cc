@echo off
rem Installs the unpacked HistoryExplorer update over the program folder.
xcopy /e /y * ..
