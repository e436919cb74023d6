# Runs in the extracted package's folder with the deployment's variables as PowerShell variables.
Write-Output "Deploying to $Environment as $Greeting"
Set-Content deployed.txt "Deployed to $Environment"
if ($Fail -eq 'True') { exit 3 }
