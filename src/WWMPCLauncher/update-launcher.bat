@echo off
rem Self-update of the launcher, given the launcher exe's name: ends the running launcher,
rem replaces the exe with the downloaded NAME.new once it is free, and starts it again.
cd /d "%~dp0"
taskkill /f /im "%~1" >nul 2>&1
:replace
move /y "%~1.new" "%~1" >nul 2>&1
if exist "%~1.new" goto replace
start "" "%~1"
